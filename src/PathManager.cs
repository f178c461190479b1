using System;
using System.Collections.Generic;
using Halfling.Geometry.Dim2;
using UnityEngine;

namespace ShipBuilder {
	/// <summary>
	/// Finds the people's paths over the ship's part cells; neighbours share an edge. A step costs 1
	/// plus the traffic flowing against it in the cell it enters.
	/// </summary>
	[AddComponentMenu("People/Path Manager")]
	public class PathManager : ShipComponent {
		/// <summary>
		/// Per-cell traffic: the people walking in each cell and direction, times
		/// TrafficIncreasePerPerson, counted again at the end of every frame.
		/// </summary>
		private readonly Dictionary<ColRow, TrafficInfo> _traffic = new Dictionary<ColRow, TrafficInfo>();
		private int _searchesThisFrame;

		public void OnEnable1() {
			if (Ship.PathManager == null)
				Ship.PathManager = this;
		}

		public override void OnDisable() {
			base.OnDisable();
			if (Ship.PathManager == this)
				Ship.PathManager = null;
		}

		/// <summary>
		/// Runs after the ship's LateUpdate0 has updated the people, so the count is this frame's.
		/// </summary>
		public void LateUpdate1() {
			_searchesThisFrame = 0;
			_traffic.Clear();
			foreach (Person person in Ship.People) {
				if (person.WalkDirection == TrafficDirection.None)
					continue;
				TrafficInfo info;
				if (!_traffic.TryGetValue(person.CurrentColRow, out info))
					_traffic[person.CurrentColRow] = info = new TrafficInfo();
				info[person.WalkDirection] += Constants.Global.TrafficIncreasePerPerson;
			}
		}

		/// <summary>
		/// False once Constants.MaxPathfindsPerFrame searches have run this frame.
		/// </summary>
		public bool CanSearch {
			get { return _searchesThisFrame < Constants.Global.MaxPathfindsPerFrame; }
		}

		/// <summary>
		/// Walkable cells are those covered by a part.
		/// </summary>
		public bool IsWalkable(ColRow cr) {
			return Ship.Parts.GetPartAt(cr) != null;
		}

		public static bool IsInside(IntRect rect, ColRow cr) {
			return cr.Column >= rect.Left && cr.Column < rect.Right && cr.Row >= rect.Bottom && cr.Row < rect.Top;
		}

		/// <summary>
		/// The cells to walk from 'from' (left out) to the nearest cell inside 'to', or null when
		/// none can be reached. Counts as one search.
		/// </summary>
		public List<ColRow> FindPath(ColRow from, IntRect to) {
			_searchesThisFrame++;
			ColRow? end = null;
			Dictionary<ColRow, ColRow> previous = Search(new[] { from }, false, cr => {
				if (IsInside(to, cr))
					end = cr;
				return end != null;
			});
			if (end == null)
				return null;
			var path = new List<ColRow>();
			for (ColRow cr = end.Value; cr != from; cr = previous[cr])
				path.Add(cr);
			path.Reverse();
			return path;
		}

		/// <summary>
		/// Adds to people, nearest to searchOrigin along paths first, until it holds count: those
		/// the job accepts who have no job or a job they rank below priority. Counts as one search
		/// and finds nobody when none is left this frame.
		/// </summary>
		public void FindPersonForJob(List<Person> people, IntRect searchOrigin, float priority, int count, Job job) {
			if (!CanSearch)
				return;
			_searchesThisFrame++;
			var starts = new List<ColRow>();
			for (int c = searchOrigin.Left; c < searchOrigin.Right; c++)
				for (int r = searchOrigin.Bottom; r < searchOrigin.Top; r++)
					if (IsWalkable(new ColRow(c, r)))
						starts.Add(new ColRow(c, r));
			// Walked backwards: the people go toward the origin, so step costs are theirs.
			Search(starts, true, cr => {
				foreach (Person person in Ship.People.GetPeopleAt(cr)) {
					Job current = person.CurrentJob;
					if (people.Count < count && current != job && !people.Contains(person) &&
						(current == null || current.GetPriorityFor(person) < priority) && job.IsValid(person))
						people.Add(person);
				}
				return people.Count >= count;
			});
		}

		/// <summary>
		/// Copies the per-cell data of the ship this one split off from.
		/// </summary>
		public void LoadArraysFrom(PathManager other) {
			_traffic.Clear();
			foreach (KeyValuePair<ColRow, TrafficInfo> pair in other._traffic)
				_traffic[pair.Key] = new TrafficInfo { Left = pair.Value.Left, Right = pair.Value.Right, Down = pair.Value.Down, Up = pair.Value.Up };
		}

		/// <summary>
		/// Cost of stepping from one cell into its neighbour.
		/// </summary>
		private float StepCost(ColRow from, ColRow to) {
			TrafficInfo info;
			if (!_traffic.TryGetValue(to, out info))
				return 1;
			var dir = TrafficInfo.DirectionFromVector(new Vector2(to.Column - from.Column, to.Row - from.Row));
			return 1 + info.GetTrafficAgainst(dir);
		}

		/// <summary>
		/// Dijkstra over the walkable cells from the starts (each admitted even if not walkable):
		/// each cell reached goes to visit, nearest first, until visit returns true. Reverse costs
		/// each step as walked toward the starts. Returns each reached cell's previous cell.
		/// </summary>
		private Dictionary<ColRow, ColRow> Search(IEnumerable<ColRow> starts, bool reverse, Func<ColRow, bool> visit) {
			var previous = new Dictionary<ColRow, ColRow>();
			var cost = new Dictionary<ColRow, float>();
			var done = new HashSet<ColRow>();
			var open = new PriorityQueue<ColRow, float>();
			foreach (ColRow start in starts) {
				cost[start] = 0;
				open.Enqueue(start, 0);
			}
			ColRow cur;
			float curCost;
			while (open.TryDequeue(out cur, out curCost)) {
				if (!done.Add(cur))
					continue;
				if (visit(cur))
					break;
				ColRow[] neighbours = {
					new ColRow(cur.Column - 1, cur.Row), new ColRow(cur.Column + 1, cur.Row),
					new ColRow(cur.Column, cur.Row - 1), new ColRow(cur.Column, cur.Row + 1)
				};
				foreach (ColRow next in neighbours) {
					if (done.Contains(next) || !IsWalkable(next))
						continue;
					float nextCost = curCost + (reverse ? StepCost(next, cur) : StepCost(cur, next));
					float old;
					if (cost.TryGetValue(next, out old) && old <= nextCost)
						continue;
					cost[next] = nextCost;
					previous[next] = cur;
					open.Enqueue(next, nextCost);
				}
			}
			return previous;
		}
	}
}

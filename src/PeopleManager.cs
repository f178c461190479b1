/*
 * Tracks the people on a ship in two structures: a list that sets their update order and a
 * multi-map from grid cell (ColRow) to the people in it. The ship drives updates through
 * UpdatePeople and LateUpdatePeople. People are registered with AddPerson and RemovePerson, and
 * UpdatePersonColRow keeps both structures in step as they move. While enabled, it fills the
 * ship's empty People slot, and on disable it clears that slot only if it still holds this
 * instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Halfling.Collections;
using Halfling.Geometry.Dim2;

namespace ShipBuilder
{
	[AddComponentMenu("People/People Manager")]
	public class PeopleManager : ShipComponent, IEnumerable<Person>
	{
		#region New API
		/// <summary>
		/// Gets the number of People this instance manages.
		/// </summary>
		public int Count { get { return _people.Count; } }
		#endregion

		#region Callbacks
		public void OnEnable1()
		{
			if (Ship.People == null)
				Ship.People = this;
		}

		public override void OnDisable()
		{
			base.OnDisable();
			if (Ship.People == this)
				Ship.People = null;
		}
		#endregion

		#region Ship Callbacks
		public void UpdatePeople()
		{
			for (var i = 0; i < _people.Count; ++i)
			{
				// A Fisher–Yates shuffle: swapping each slot i with a random slot from i onward
				// gives people a new random update order on every call.
				var j = UnityEngine.Random.Range(i, _people.Count);
				var temp = _people[j];
				_people[j] = _people[i];
				_people[i] = temp;
			}
			// Loops over a copy so that a person's update can add or remove people without
			// breaking the iteration.
			foreach (var person in new List<Person>(_people))
				person.UpdatePerson();
		}
		public void LateUpdatePeople()
		{
			foreach (var person in new List<Person>(_people))
				person.LateUpdatePerson();
		}
		#endregion

		#region Person Callbacks
		public void InstantiatePerson(Person prefab, Vector2 pos)
		{
			// Ship is set on every child ShipComponent before AwakeEnableInOrder runs, so their
			// awake and enable code already sees it.
			Person person = InstantiateWithoutAwakeEnable(prefab, transform);
			foreach (var comp in person.GetComponentsInChildren<ShipComponent>())
				comp.Ship = Ship;
			person.transform.localPosition = new Vector3(pos.x, pos.y, prefab.transform.localPosition.z);
			AwakeEnableInOrder(person);
		}
		public void AddPerson(Person person)
		{
			if (person == null)
				throw new ArgumentNullException("person");
			if (_people.Contains(person))
				throw new InvalidOperationException("PeopleManager already contains person " + person.name + ".");
			_people.Add(person);
			_peopleMap.Add(person.CurrentColRow, person);
			foreach (var comp in person.GetComponentsInChildren<ShipComponent>())
				comp.Ship = Ship;
		}
		public void RemovePerson(Person person)
		{
			if (person == null)
				throw new ArgumentNullException("person");
			if (!_people.Contains(person))
				throw new InvalidOperationException("PeopleManager does not contain person " + person.name + ".");
			person.ResetPath();
			_people.Remove(person);
			// Removes the map entry by the current cell, so UpdatePersonColRow must have run after
			// every move; otherwise a stale entry stays behind.
			_peopleMap.Remove(person.CurrentColRow, person);
		}
		public void UpdatePersonColRow(Person person, ColRow oldColRow)
		{
			_peopleMap.Remove(oldColRow, person);
			_peopleMap.Add(person.CurrentColRow, person);
		}
		public IEnumerable<Person> GetPeopleAt(ColRow cr)
		{
			foreach (var person in _peopleMap[cr])
				yield return person;
		}
		public IEnumerable<Person> GetPeopleAt(int column, int row)
		{
			return GetPeopleAt(new ColRow(column, row));
		}
		#endregion

		#region IEnumerable Implementation
		public IEnumerator<Person> GetEnumerator() { return _people.GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
		#endregion

		#region Data
		readonly List<Person> _people = new List<Person>();
		readonly MultiDictionary<ColRow, Person> _peopleMap = new MultiDictionary<ColRow, Person>(false);
		#endregion
	}
}

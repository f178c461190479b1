/*
 * Defines orders that people follow. The abstract base keeps distinct followers and calls hooks on
 * add and remove, while subclasses decide who may follow, each follower's next destination and
 * what arrival does. A move order sends followers to a part and then clears their order. An ammo
 * supply order carries ammo from a supplier part to ammo users picked at random. A crew order
 * sends each follower to the nearest free cell in a part and makes arrivals current crew.
 */
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ShipBuilder {
	public abstract class Order {
		/// <summary>
		/// Each person appears at most once, since AddFollower and RemoveFollower throw on a
		/// duplicate or an absent person.
		/// </summary>
		private readonly List<Person> _followers = new List<Person>();
		/// <summary>
		/// A read-only wrapper over the live list: callers see later changes but cannot edit it.
		/// </summary>
		public ReadOnlyCollection<Person> Followers { get { return _followers.AsReadOnly(); } }
		
		public virtual bool DeselectUponIssuing { get { return false; } }
		
		public abstract bool IsValid( Person person );
		public void AddFollower( Person person ) {
			if ( person == null )
				throw new System.ArgumentNullException( "person" );
			if ( _followers.Contains( person ) )
				throw new System.InvalidOperationException( "The specified person is already following this order." );
			_followers.Add( person );
			OnFollowerAdded( person );
		}
		public void RemoveFollower( Person person ) {
			if ( person == null )
				throw new System.ArgumentNullException( "person" );
			if ( !_followers.Contains( person ) )
				throw new System.InvalidOperationException( "The specified person is not following this order." );
			_followers.Remove( person );
			OnFollowerRemoved( person );
		}
		public abstract PathNode? GetDestination( Person person );
		public virtual void OnArrived( Person person ) {
			if ( person == null )
				throw new System.ArgumentNullException( "person" );
		}

		protected virtual void OnFollowerAdded( Person person ) { }
		protected virtual void OnFollowerRemoved( Person person ) { }
	}

	public class MoveOrder : Order {
		private readonly ShipPart _part;

		public MoveOrder( ShipPart part ) {
			if ( part == null )
				throw new System.ArgumentNullException( "part" );
			_part = part;
		}

		public override bool IsValid( Person person ) {
			if ( person == null )
				throw new System.ArgumentNullException( "person" );
			return _part != null && _part.Ship == person.Ship;
		}
		public override PathNode? GetDestination( Person person ) {
			if ( person == null )
				throw new System.ArgumentNullException( "person" );
			return new PathNode( _part, false );
		}
		public override void OnArrived( Person person ) {
			if ( person == null )
				throw new System.ArgumentNullException( "person" );
			person.CurrentOrder = null;
		}
	}

	public class AmmoSupplyOrder : Order {
		private readonly ShipPart _supplier;
		/// <summary>
		/// Each carrier's chosen receiver; a null value means no ammo user wanted ammo at the last
		/// pick.
		/// </summary>
		private readonly Dictionary<Person, ShipPart> _receivers = new Dictionary<Person, ShipPart>();

		public override bool DeselectUponIssuing { get { return true; } }
		
		public AmmoSupplyOrder( ShipPart supplier ) {
			if ( supplier == null )
				throw new System.ArgumentNullException( "supplier" );
			_supplier = supplier;
		}

		public override bool IsValid( Person person ) {
			if ( person == null )
				throw new System.ArgumentNullException( "person" );
			return _supplier != null && _supplier.Ship == person.Ship;
		}
		public override PathNode? GetDestination( Person person ) {
			if ( person == null )
				throw new System.ArgumentNullException( "person" );
			if ( person.CarryingAmmo ) {
				ShipPart p = _receivers[person];
				// The stored receiver is re-picked when it is null, on another ship or unable to
				// operate; if it is still null, the carrier gets no destination.
				if ( p == null || p.Ship != person.Ship || !p.CanOperate ) {
					UpdatePersonReceiver( person );
					p = _receivers[person];
				}
				return p != null ? (PathNode?)new PathNode( p, false ) : null;
			}
			else {
				return new PathNode( _supplier, false );
			}
		}
		public override void OnArrived( Person person ) {
			if ( person.CarryingAmmo ) {
				ShipPart receiver = _receivers[person];
				// One unit is delivered only when the receiver has room; otherwise the person
				// keeps the ammo and a new receiver is picked.
				if ( receiver.CurAmmo < receiver.MaxAmmo ) {
					++receiver.CurAmmo;
					person.CarryingAmmo = false;
				}
				else {
					UpdatePersonReceiver( person );
				}
			}
			else if( _supplier.CanOperate ) {
				// Picking up ammo also chooses the receiver, so the next GetDestination has an
				// entry to route to.
				person.CarryingAmmo = true;
				UpdatePersonReceiver( person );
			}
		}

		protected override void OnFollowerRemoved( Person person ) {
			// Leaving drops carried ammo and forgets the receiver.
			person.CarryingAmmo = false;
			_receivers.Remove( person );
		}

		private void UpdatePersonReceiver( Person person ) {
			// Ammo users with positive CurAmmoDesire enter the wheel with that desire; one is
			// picked at random, or null is stored when none qualifies.
			Halfling.RouletteWheel<ShipPart> wheel = new Halfling.RouletteWheel<ShipPart>();
			foreach ( ShipPart p in _supplier.CurrentAmmoUsers )
			{
				float desire = p.CurAmmoDesire;
				if ( desire > 0.0f )
					wheel.Add( p, desire );
			}
			if ( wheel.Count > 0 ) {
				_receivers[person] = wheel.PickRandom().Object;
			}
			else {
				_receivers[person] = null;
			}
		}
	}

	public class CrewOrder : Order {
		private readonly ShipPart _part;
		/// <summary>
		/// People who reached the part; they get a null destination, and each is added to the
		/// part's current crew only once.
		/// </summary>
		private readonly List<Person> _arrivedPeople = new List<Person>();
		public override bool DeselectUponIssuing { get { return true; } }
		
		public CrewOrder( ShipPart part ) {
			if ( part == null )
				throw new System.ArgumentNullException( "part" );
			_part = part;
		}

		public override bool IsValid( Person person ) {
			if ( person == null )
				throw new System.ArgumentNullException( "person" );
			// Joining is allowed while intended crew is below MinCrew; existing followers stay
			// valid once the crew is full.
			return _part != null && _part.Ship == person.Ship &&
				( _part.IntendedCrew.Count < _part.MinCrew || Followers.Contains( person ) );
		}
		public override PathNode? GetDestination( Person person ) {
			if ( person == null )
				throw new System.ArgumentNullException( "person" );
			return _arrivedPeople.Contains( person ) ?
				(PathNode?)null :
				(PathNode?)new PathNode( GetDestinationInPart( person, _part ) );
		}
		public override void OnArrived( Person person ) {
			if ( !_arrivedPeople.Contains( person ) ) {
				_arrivedPeople.Add( person );
				_part.AddCurrentCrew( person );
			}
		}

		protected override void OnFollowerAdded( Person person ) {
			_part.AddIntendedCrew( person );
		}
		protected override void OnFollowerRemoved( Person person ) {
			_arrivedPeople.Remove( person );
			_part.RemoveCurrentCrew( person );
			_part.RemoveIntendedCrew( person );
		}
		private static Halfling.Geometry.Dim2.ColRow GetDestinationInPart( Person person, ShipPart part ) {
			// Removes cells claimed by other intended crew, using their destination cell if set,
			// else their current cell.
			List<Halfling.Geometry.Dim2.ColRow> unoccupied = new List<Halfling.Geometry.Dim2.ColRow>( part.ColRowGrid() );
			foreach ( Person p in part.IntendedCrew)
				if ( p != person ) {
					if ( p.Destination.HasValue )
						unoccupied.Remove( p.Destination.Value.ColRow );
					else
						unoccupied.Remove( p.CurrentColRow );
				}
			Halfling.Geometry.Dim2.ColRow defaultDestination = person.CurrentColRow;
			// Chooses the free cell nearest the person's cell by Manhattan distance, keeping the
			// first on ties; e.g. from (2,3), (4,3) at distance 2 beats (2,6) at distance 3. With
			// no free cell the part's first cell is used.
			Halfling.Geometry.Dim2.ColRow res = part.ColRowGrid().First();
			int resDist = int.MaxValue;
			int dist;
			foreach ( Halfling.Geometry.Dim2.ColRow cr in unoccupied ) {
				dist = UnityEngine.Mathf.Abs( defaultDestination.Column - cr.Column )
					+ UnityEngine.Mathf.Abs( defaultDestination.Row - cr.Row );
				if ( dist < resDist ) {
					res = cr;
					resDist = dist;
				}
			}
			return res;
		}
	}
}

/*
 * Enums for four traffic directions plus None, and for part limit kinds.
 */
using UnityEngine;

namespace ShipBuilder {
	public enum TrafficDirection {
		Down,
		Left,
		Right,
		Up,
		None
	}

	public enum PartLimitType {
		None,
		Bridge,
		Thruster
	}
}

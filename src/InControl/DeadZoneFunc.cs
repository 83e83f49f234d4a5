/*
 * A delegate that maps raw x and y through two dead-zone bounds.
 */
using UnityEngine;


namespace InControl
{
	public delegate Vector2 DeadZoneFunc( float x, float y, float lowerDeadZone, float upperDeadZone );
}

/*
 * Supplies a GameObject together with the world position where its sparkle is placed.
 */
using UnityEngine;

public interface ISparkleObject
{
	GameObject GameObject { get; }
	Vector3 SparklePosition { get; }
}

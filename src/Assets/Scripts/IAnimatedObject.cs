/*
 * Declares one event whose handlers receive the raising object itself.
 */
using System;

public interface IAnimatedObject
{
	event Action<IAnimatedObject> ReachedEnd;
}

/*
 * A callback that takes one Direction from Core and returns nothing.
 */
using Core;

public delegate void PushedCallback(Direction direction);

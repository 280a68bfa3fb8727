/*
 * A handler receiving a damage amount, push force and DamageType.
 */
using UnityEngine;

public delegate void TakeDamageCallback(int amount, Vector2 force, DamageType damageType);

/*
 * Central table of game tuning values: a fixed step, startup and update priorities, depth layers,
 * weapon, HUD and camera numbers, and stat objects for the player, blocks, projectiles and enemy
 * kinds. Simple numbers are const, so they are copied into callers at compile time and need a
 * rebuild to change. Object entries are static readonly references built once with object
 * initializers. Each starts from its class defaults, and only the listed properties change. Those
 * objects still have public setters, so writing to one changes it for every reader. Two helpers
 * load music by name and index the lighting and parallax tables.
 */
using System.Globalization;
using UnityEngine;
using Core.Collision;
using Core.ConstantTypes;
using Core.ConstantTypes.Lightings;

namespace Core
{
	public static class Constants
	{
		/// <summary>
		/// Equals 1/60, about 0.0167. It is a fixed constant, not the measured frame time, so code
		/// using it assumes 60 steps per unit of time.
		/// </summary>
		public const float Elapsed = 1f / 60f;

		/// <summary>
		/// InvariantCulture keeps number formatting and parsing the same on every machine locale,
		/// so 1.5 is never written as "1,5".
		/// </summary>
		public static readonly CultureInfo Culture = CultureInfo.InvariantCulture;

		/// <summary>
		/// The (0.5, 0.5) follow offset is half of a 1-by-1 Tile in each direction.
		/// </summary>
		public static readonly CameraSettings Camera = new CameraSettings
		{
			PlayerFollowOffset = new Vector2(0.5f, 0.5f),
			FloorCurtainsCameraOffset = 1f
		};

		/// <summary>
		/// The value 4 equals the count of Direction's first four members, Right through Down.
		/// </summary>
		public static readonly DirectionSettings Direction = new DirectionSettings
		{
			DirectionTypes = 4
		};

		/// <summary>
		/// Both switches are const false, and flipping one takes effect only after a rebuild.
		/// </summary>
		public static class LocalDebug
		{
			public const bool AlwaysNewSaveFile = false;
			public const bool IgnoreCutscenes = false;
		}

		/// <summary>
		/// Services at -100 is the lowest start priority and Projectile at 70 the highest. Ties
		/// carry no order among themselves from these numbers alone, such as Trigger and Stair at
		/// 20, Sign and TeleportTarget at 30, or all enemy kinds at 60.
		/// </summary>
		public static class StartupOrder
		{
			public const int Services = -100;
			public const int AudioManager = -90;
			public const int AnimationManager = -80;
			public const int HUDCamera = -70;
			public const int WorldCamera = -60;
			public const int LightMap = 10;
			public const int Trigger = 20;
			public const int Stair = 20;
			public const int Sign = 30;
			public const int TeleportTarget = 30;
			public const int DynamicObjects = 40;
			/// <summary>
			/// At 45, Player sits between DynamicObjects (40) and Character (50), so it is not tied
			/// with any other entry.
			/// </summary>
			public const int Player = 45;
			public const int Character = 50;
			public const int Enemy = 60;
			public const int Turnip = 60;
			public const int FlopFlop = 60;
			public const int Ghost = 60;
			public const int PetalSlug = 60;
			public const int Picerate = 60;
			public const int Cactus = 60;
			public const int Jenny = 60;
			public const int Projectile = 70;
		}

		/// <summary>
		/// This differs from StartupOrder for the cameras. HUDCamera and WorldCamera start early
		/// (-70 and -60) but come last here (80 and 90), after LightMap at 70. Player at 5 is the
		/// lowest update priority.
		/// </summary>
		public static class UpdateOrder
		{
			public const int Player = 5;
			public const int Character = 10;
			public const int Enemy = 20;
			public const int Turnip = 20;
			public const int FlopFlop = 20;
			public const int Ghost = 20;
			public const int PetalSlug = 20;
			public const int Picerate = 20;
			public const int Cactus = 20;
			public const int Jenny = 20;
			public const int Projectile = 30;
			public const int Trigger = 40;
			public const int Stair = 40;
			public const int Sign = 50;
			public const int TeleportTarget = 50;
			public const int DynamicObjects = 60;
			public const int LightMap = 70;
			public const int HUDCamera = 80;
			public const int WorldCamera = 90;
		}

		/// <summary>
		/// Float depths run from Floor at 100 down to Overlay at -20. The fractional steps leave
		/// room to fit new layers between existing ones, as PressurePadGlow at 98.9 fits between
		/// Trigger (99) and TeleportTargetFlat (98.5).
		/// </summary>
		public static class DepthOrder
		{
			public const float Floor = 100f;
			public const float Trigger = 99f;
			public const float PressurePadGlow = 98.9f;
			public const float TeleportTargetFlat = 98.5f;
			public const float TeleportTargetFlatGlow = 98.4f;
			public const float BelowShadow = 98f;
			public const float DeadEnemies = 97.5f;
			/// <summary>
			/// Shadow (97) lies between DeadEnemies (97.5) and MagmaShadow (96.9).
			/// </summary>
			public const float Shadow = 97f;
			public const float MagmaShadow = 96.9f;
			public const float PushBlockDust = 96.5f;
			public const float EnemyFlySmokeParticle = -10f;
			public const float Overlay = -20f;
		}

		public static class Player
		{
			/// <summary>
			/// Starts from Character's defaults and overrides six values, with FeetOffset and
			/// ShadowOffset at 0.3 in place of 0.5. The rest keep their defaults, for example
			/// KnockTime 0.2 and IsKnockable true. ShouldDieOverSpikes stays false because this is
			/// a Character, not an Enemy.
			/// </summary>
			public static readonly ConstantTypes.Character Character = new ConstantTypes.Character
			{
				StartingHealth = 4,
				MoveSpeed = 5f,
				CanGlide = true,
				InvincibleTime = 1.5f,
				FeetOffset = new Vector2(0.3f, 0.3f),
				ShadowOffset = new Vector2(0.3f, -0.3f)
			};

			public const float PushDelay = 0.3f;
			public const float PushProbe = 0.1f;
			public const float DeathTime = 1.5f;
			public const float DeathFadeTime = 0.5f;
			public const int SpikeDamage = 1;
			public const float SpikeKnockBack = 1f;
			public static readonly Vector3 SpeechBubbleOffset = new Vector3(0.5f, 1f, 0f);
		}

		public static class HUD
		{
			public const float BlinkTime = 0.25f;
			public const float CoinShowTime = 3f;
			public const float CoinJumpTime = 0.3f;
			public const float CoinJumpScale = 0.2f;
			public const float ToolHintTime = 2f;
		}

		/// <summary>
		/// Tiles measure 1 by 1, so the frequent 0.5 offsets in this table equal half a tile.
		/// </summary>
		public static class Tile
		{
			public const float Width = 1f;
			public const float Height = 1f;
		}

		public static class CameraEffects
		{
			public const int ShakeFrequency = 2;
		}

		public static class Compositions
		{
			/// <summary>
			/// Loads a clip from the Resources folder under "Music/", so a name "A" loads
			/// "Music/A". The as-cast yields null when nothing is found or the asset is not an
			/// AudioClip, so callers must handle null. Each call queries Resources.Load again.
			/// </summary>
			public static AudioClip GetTrack(string name)
			{
				return Resources.Load("Music/" + name, typeof(AudioClip)) as AudioClip;
			}
		}

		public static class Lightings
		{
			/// <summary>
			/// Index i holds Mix i, for i from 0 to 3.
			/// </summary>
			static readonly LightSettings[] lightings =
			{
				new LightSettings(0f),
				new LightSettings(1f),
				new LightSettings(2f),
				new LightSettings(3f)
			};

			/// <summary>
			/// Returns the shared entry for indices 0 to 3; any other index, including -1, throws
			/// IndexOutOfRangeException. Mix is read-only, so callers cannot alter the shared
			/// entry.
			/// </summary>
			public static LightSettings GetLighting(int index)
			{
				return lightings[index];
			}
		}

		public static class Bomb
		{
			public const int EnemyDamage = 2;
			public const float EnemyExplosionKnockBackForce = 1.5f;
			/// <summary>
			/// Both sizes are 3, so the explosion area is square, 3 by 3.
			/// </summary>
			public const int ExplosionSizeX = 3;
			public const int ExplosionSizeY = 3;
			public const float FuseTime = 2f;
			/// <summary>
			/// Strength and negation pairs recur across the table: bomb 0.4 and 1.5, enemy death
			/// 0.2 and 1, Titan fall 0.3 and 1.5.
			/// </summary>
			public const float ExplosionShakeStrength = 0.4f;
			public const float ExplosionShakeNegation = 1.5f;
		}

		public static class Crystal
		{
			public static readonly Vector2 FeetOffset = new Vector2(0.5f, 0.5f);
			/// <summary>
			/// Together with MinActiveFPS these bound a range of 4 to 20.
			/// </summary>
			public const float MaxActiveFPS = 20f;
			public const float MinActiveFPS = 4f;
		}

		public static class Sign
		{
			public const float ActivationRange = 2.25f;
			public const float ActivationSpread = 0.7f;
			public static readonly Vector3 SpeechBubbleOffset = new Vector3(0f, 0.75f, 0f);
		}

		public static class OldMan
		{
			public static readonly Vector3 SpeechBubbleOffset = new Vector3(0f, 0.75f, 0f);
			public static readonly Vector3 ExplosionOffset = new Vector3(0f, 0.25f, 0f);
			/// <summary>
			/// FreezeTime 3 and FreezeShakeStartFraction 0.7 equal Enemy's FreezeTime and
			/// FreezeShakeStartAtFraction defaults. They are separate constants, so changing Enemy
			/// leaves these alone.
			/// </summary>
			public const float BurnTimeBeforeImminentDeath = 2f;
			public const float FreezeTime = 3f;
			public const float FreezeShakeStartFraction = 0.7f;
			/// <summary>
			/// FlyTime 1 matches Enemy's default FlyTime, and FlyHeight 10 matches its default
			/// FlyDistance.
			/// </summary>
			public const float FlyTime = 1f;
			public const float FlyHeight = 10f;
		}

		public static class Stick
		{
			public const int Damage = 1;
			public const float KnockBackForce = 1f;
			public const float Reach = 0.75f;
			public const float Cooldown = 0.3f;
			public const float CancelTime = 0.2f;
			public const float BurnTime = 5f;
		}

		/// <summary>
		/// FireSword doubles Stick's Damage (2 against 1), reaches farther (1 against 0.75) and
		/// knocks harder (1.5 against 1). Cooldown and CancelTime are equal.
		/// </summary>
		public static class FireSword
		{
			public const int Damage = 2;
			public const float KnockBackForce = 1.5f;
			public const float Reach = 1f;
			public const float Cooldown = 0.3f;
			public const float CancelTime = 0.2f;
		}

		public static class IceWand
		{
			public const float Cooldown = 0.5f;
			public const float CancelTime = 0.3f;
			public const float WallFreezeTime = 3f;
			public const float DestroyShakeStrength = 0.2f;
			public const float DestroyShakeNegation = 1f;
		}

		/// <summary>
		/// The teleport wand and its target share IceWand's Cooldown 0.5 and CancelTime 0.3.
		/// </summary>
		public static class TeleportWand
		{
			public const float Cooldown = 0.5f;
			public const float CancelTime = 0.3f;

			/// <summary>
			/// Damage 0 and speed 16, twice IceBullet's 8 and the fastest projectile in this table.
			/// </summary>
			public static readonly ConstantTypes.Projectile Bolt = new ConstantTypes.Projectile
			{
				Damage = 0,
				MoveSpeed = 16f,
				LiveTime = 2f,
				ShadowOffset = new Vector2(0f, -0.5f)
			};
		}

		public static class TeleportWandTarget
		{
			public const float Cooldown = 0.5f;
			public const float CancelTime = 0.3f;
			public const float PlacementDelay = 0.15f;
			public static readonly Vector2 SandBlastOffset = new Vector2(0f, 0.25f);
			public static readonly Vector2 IceBulletTeleportOffset = new Vector2(0.25f, 0.25f);
		}

		public static class MagmaBall
		{
			public const float Time = 1.5f;
			public const float Height = 4f;
			public const float MinHeight = 0.5f;
			public static readonly Vector2 ShadowOffset = Vector2.zero;
			/// <summary>
			/// ShadowScale copies Character's default (0.75, 0.5, 1) as a separate value.
			/// </summary>
			public static readonly Vector3 ShadowScale = new Vector3(0.75f, 0.5f, 1f);
			/// <summary>
			/// SmallShadowScale is 0.4 times ShadowScale in x and y: 0.3/0.75 and 0.2/0.5.
			/// </summary>
			public static readonly Vector3 SmallShadowScale = new Vector3(0.3f, 0.2f, 1f);
			public const float ShadowAlpha = 0.5f;
		}

		public static class ItansShoppe
		{
			public const string ContainerResource = "Prefabs/ItansShoppe";
			public const float FadeTime = 0.5f;
			public const float IntroOutroTime = 2f;
			public const float MoveSpeed = 3f;

			/// <summary>
			/// Seven layers spaced 0.5 apart: layer n gives 0.5 × (n + 1), so layer 3 gives 2.
			/// </summary>
			static readonly float[] paralaxAmounts = { 0.5f, 1f, 1.5f, 2f, 2.5f, 3f, 3.5f };

			public static GameObject ContainerPrefab { get; }

			/// <summary>
			/// Valid layers are 0 to 6; any other value throws IndexOutOfRangeException.
			/// </summary>
			public static float GetParalaxAmount(int layer)
			{
				return paralaxAmounts[layer];
			}
		}

		/// <summary>
		/// Combined with bitwise OR into one flags value. Both masks must stay declared above
		/// PushBlock, TitanBlock and TeleportBlock. Static fields initialize in text order and
		/// those entries read the masks, so moved below them the entries would copy 0.
		/// </summary>
		static readonly CollisionTags blockTags = CollisionTags.Pushable | CollisionTags.Block | CollisionTags.Solid | CollisionTags.Plate;
		/// <summary>
		/// Tags a block collides with, shared by all three block entries below.
		/// </summary>
		static readonly CollisionTags blockCollidesWithTags = CollisionTags.Wall | CollisionTags.Block | CollisionTags.Solid | CollisionTags.Obstacle | CollisionTags.BlockReserver | CollisionTags.Character | CollisionTags.Enemy | CollisionTags.Player | CollisionTags.Thrown | CollisionTags.BladedWeapon;

		/// <summary>
		/// The only block entry of the PushBlock type, adding a melt offset and destroy shake. Its
		/// shake values, 0.2 and 1, equal IceWand's destroy shake.
		/// </summary>
		public static readonly ConstantTypes.Pushables.PushBlock PushBlock = new ConstantTypes.Pushables.PushBlock
		{
			MoveSpeed = 3f,
			CollisionTags = blockTags,
			CollidesWithTags = blockCollidesWithTags,
			ParticleHorizontalDust = "BlockDustHorizontal",
			ParticleVerticalDust = "BlockDustVertical",
			PushesDownPlates = true,
			MeltOffset = new Vector2(0.5f, 0.5f),
			DestroyShakeStrength = 0.2f,
			DestroyShakeNegation = 1f
		};

		/// <summary>
		/// TitanBlock and TeleportBlock hold identical values but are separate objects, so setting
		/// one leaves the other unchanged.
		/// </summary>
		public static readonly ConstantTypes.Pushable TitanBlock = new ConstantTypes.Pushable
		{
			MoveSpeed = 3f,
			CollisionTags = blockTags,
			CollidesWithTags = blockCollidesWithTags,
			ParticleHorizontalDust = "BlockDustHorizontal",
			ParticleVerticalDust = "BlockDustVertical",
			PushesDownPlates = true
		};

		public static readonly ConstantTypes.Pushable TeleportBlock = new ConstantTypes.Pushable
		{
			MoveSpeed = 3f,
			CollisionTags = blockTags,
			CollidesWithTags = blockCollidesWithTags,
			ParticleHorizontalDust = "BlockDustHorizontal",
			ParticleVerticalDust = "BlockDustVertical",
			PushesDownPlates = true
		};

		/// <summary>
		/// The only projectile entry that has a SpinSpeed.
		/// </summary>
		public static readonly ConstantTypes.Projectiles.Axe Axe = new ConstantTypes.Projectiles.Axe
		{
			Damage = 1,
			MoveSpeed = 5f,
			LiveTime = 3f,
			ShadowOffset = new Vector2(0f, -0.5f),
			SpinSpeed = 720f
		};

		/// <summary>
		/// Damage 0, like the teleport Bolt. Every projectile entry uses ShadowOffset (0, -0.5).
		/// </summary>
		public static readonly ConstantTypes.Projectile IceBullet = new ConstantTypes.Projectile
		{
			Damage = 0,
			MoveSpeed = 8f,
			LiveTime = 2f,
			ShadowOffset = new Vector2(0f, -0.5f)
		};

		public static readonly ConstantTypes.Projectile Laser = new ConstantTypes.Projectile
		{
			Damage = 1,
			MoveSpeed = 6f,
			LiveTime = 3f,
			ShadowOffset = new Vector2(0f, -0.5f)
		};

		/// <summary>
		/// MagicOrbBullet, DeerJennyMagicBall and TheLichousMagicBall share damage 1, speed 4 and
		/// life 4, but they are separate objects.
		/// </summary>
		public static readonly ConstantTypes.Projectile MagicOrbBullet = new ConstantTypes.Projectile
		{
			Damage = 1,
			MoveSpeed = 4f,
			LiveTime = 4f,
			ShadowOffset = new Vector2(0f, -0.5f)
		};

		public static readonly ConstantTypes.Projectile DeerJennyMagicBall = new ConstantTypes.Projectile
		{
			Damage = 1,
			MoveSpeed = 4f,
			LiveTime = 4f,
			ShadowOffset = new Vector2(0f, -0.5f)
		};

		public static readonly ConstantTypes.Projectile TheLichousMagicBall = new ConstantTypes.Projectile
		{
			Damage = 1,
			MoveSpeed = 4f,
			LiveTime = 4f,
			ShadowOffset = new Vector2(0f, -0.5f)
		};

		/// <summary>
		/// The slowest projectile (speed 3), with life 5. Only FishbunjinDumbbell, at 6, lives
		/// longer.
		/// </summary>
		public static readonly ConstantTypes.Projectile TheLichousFireBall = new ConstantTypes.Projectile
		{
			Damage = 1,
			MoveSpeed = 3f,
			LiveTime = 5f,
			ShadowOffset = new Vector2(0f, -0.5f)
		};

		public static readonly ConstantTypes.Projectile Thorn = new ConstantTypes.Projectile
		{
			Damage = 1,
			MoveSpeed = 6f,
			LiveTime = 3f,
			ShadowOffset = new Vector2(0f, -0.5f)
		};

		public static readonly ConstantTypes.Projectile FishbunjinDumbbell = new ConstantTypes.Projectile
		{
			Damage = 1,
			MoveSpeed = 4f,
			LiveTime = 6f,
			ShadowOffset = new Vector2(0f, -0.5f)
		};

		/// <summary>
		/// Starts from Enemy defaults, so besides these four values it has ShouldDieOverSpikes
		/// true, PercentageOfHeartDrops 25 and FreezeTime 3. Damage 1 and KnockBackForce 1 restate
		/// the defaults.
		/// </summary>
		public static readonly ConstantTypes.Enemy Turnip = new ConstantTypes.Enemy
		{
			StartingHealth = 2,
			MoveSpeed = 2f,
			Damage = 1,
			KnockBackForce = 1f
		};

		/// <summary>
		/// Sets only health and speed; Damage 1 and KnockBackForce 1 come from Enemy's defaults.
		/// </summary>
		public static readonly ConstantTypes.Enemy Fishbun = new ConstantTypes.Enemy
		{
			StartingHealth = 2,
			MoveSpeed = 3f
		};

		public static readonly ConstantTypes.Enemy Pancake = new ConstantTypes.Enemy
		{
			StartingHealth = 2,
			MoveSpeed = 2.5f,
			Damage = 1,
			KnockBackForce = 1f
		};

		/// <summary>
		/// Walk times run from 1 to 3, a wider span than the default 1 to 2.
		/// </summary>
		public static readonly ConstantTypes.Enemy PetalSlug = new ConstantTypes.Enemy
		{
			StartingHealth = 3,
			MoveSpeed = 1f,
			Damage = 1,
			KnockBackForce = 1f,
			MinWalkTime = 1f,
			MaxWalkTime = 3f
		};

		public static readonly ConstantTypes.Enemy Picerate = new ConstantTypes.Enemy
		{
			StartingHealth = 3,
			MoveSpeed = 3f
		};

		/// <summary>
		/// Sets CanFreeze false and FreezeTime 0. LengthBeforeRisingSqr 9 and
		/// LengthBeforeFallingSqr 16 are 3 and 4 squared, so the falling value is the larger.
		/// </summary>
		public static readonly ConstantTypes.Enemies.Ghost Ghost = new ConstantTypes.Enemies.Ghost
		{
			StartingHealth = 2,
			MoveSpeed = 1.5f,
			IsKnockable = false,
			CanFreeze = false,
			FreezeTime = 0f,
			PlayerOffset = new Vector2(0f, 0.25f),
			LengthBeforeRisingSqr = 9f,
			LengthBeforeFallingSqr = 16f,
			AttackHeight = 0.5f,
			AttackRiseSpeed = 1.5f,
			TransitionAnimationCooldown = 0.5f,
			KillAreaMultiplier = 100f
		};

		/// <summary>
		/// FireDistanceSquared 49 is 7 squared. The FeetOffset y of 0.48 sits just under the 0.5
		/// default.
		/// </summary>
		public static readonly ConstantTypes.Enemies.Volcano Volcano = new ConstantTypes.Enemies.Volcano
		{
			StartingHealth = 3,
			MoveSpeed = 1.5f,
			Damage = 1,
			KnockBackForce = 1f,
			FeetOffset = new Vector2(0.5f, 0.48f),
			FireCooldown = 3f,
			FireDistanceSquared = 49f
		};

		/// <summary>
		/// FreezeTime 5 replaces Enemy's default 3.
		/// </summary>
		public static readonly ConstantTypes.Enemies.Titan Titan = new ConstantTypes.Enemies.Titan
		{
			StartingHealth = 3,
			MoveSpeed = 1.5f,
			Damage = 1,
			KnockBackForce = 1.5f,
			FreezeTime = 5f,
			FlightHeight = 0.5f,
			FreezeFlyTime = 0.4f,
			FreezeFallTime = 0.2f,
			FreezeRaiseHeight = 0.5f,
			FallShakeStrength = 0.3f,
			FallShakeNegation = 1.5f
		};

		/// <summary>
		/// Sets AttackCooldown 2 but leaves AttackRange and DirectionAttackRange at 0, unlike
		/// JennyRichYellow. KnockBackForce comes from the default 1.
		/// </summary>
		public static readonly ConstantTypes.Enemies.Jenny JennyRichBlue = new ConstantTypes.Enemies.Jenny
		{
			StartingHealth = 3,
			MoveSpeed = 2.5f,
			Damage = 1,
			MinWalkTime = 1f,
			MaxWalkTime = 2f,
			AttackCooldown = 2f
		};

		/// <summary>
		/// A plain Enemy, not a Jenny, so it has no attack settings at all.
		/// </summary>
		public static readonly ConstantTypes.Enemy JennyRichGreen = new ConstantTypes.Enemy
		{
			StartingHealth = 3,
			MoveSpeed = 2.5f,
			Damage = 1,
			KnockBackForce = 1f,
			MinWalkTime = 1f,
			MaxWalkTime = 2f
		};

		public static readonly ConstantTypes.Enemies.Jenny JennyRichYellow = new ConstantTypes.Enemies.Jenny
		{
			StartingHealth = 3,
			MoveSpeed = 2.5f,
			Damage = 1,
			MinWalkTime = 1f,
			MaxWalkTime = 2f,
			AttackCooldown = 2f,
			AttackRange = 4f,
			DirectionAttackRange = 0.5f
		};

		/// <summary>
		/// Shares a pattern with TheLichousTurnip, DeerJenny, Fishbunjin and MechaItan. FeetOffset
		/// (1, 1) and ShadowOffset (1, -1) double the defaults (0.5, 0.5) and (0.5, -0.5),
		/// ShadowScale (1.5, 1, 1) doubles the x and y of (0.75, 0.5, 1), and heart drops are 0.
		/// MoveSpeed 10.5 is the highest of any character or enemy entry.
		/// </summary>
		public static readonly ConstantTypes.Enemy TheRuby = new ConstantTypes.Enemy
		{
			StartingHealth = 4,
			MoveSpeed = 10.5f,
			IsKnockable = false,
			CanFreeze = false,
			FreezeTime = 0f,
			InvincibleTime = 1.5f,
			Damage = 1,
			KnockBackForce = 1.5f,
			PercentageOfHeartDrops = 0f,
			FeetOffset = new Vector2(1f, 1f),
			ShadowOffset = new Vector2(1f, -1f),
			ShadowScale = new Vector3(1.5f, 1f, 1f)
		};

		/// <summary>
		/// Unlike the others with this pattern, it keeps CanFreeze true, with FreezeTime 0.
		/// </summary>
		public static readonly ConstantTypes.Enemy TheLichousTurnip = new ConstantTypes.Enemy
		{
			StartingHealth = 3,
			MoveSpeed = 2f,
			IsKnockable = false,
			CanFreeze = true,
			FreezeTime = 0f,
			InvincibleTime = 1.5f,
			Damage = 1,
			KnockBackForce = 1.5f,
			PercentageOfHeartDrops = 0f,
			FeetOffset = new Vector2(1f, 1f),
			ShadowOffset = new Vector2(1f, -1f),
			ShadowScale = new Vector3(1.5f, 1f, 1f)
		};

		public static readonly ConstantTypes.Enemy DeerJenny = new ConstantTypes.Enemy
		{
			StartingHealth = 3,
			MoveSpeed = 2.5f,
			IsKnockable = false,
			CanFreeze = false,
			FreezeTime = 0f,
			InvincibleTime = 1.5f,
			Damage = 1,
			KnockBackForce = 1.5f,
			PercentageOfHeartDrops = 0f,
			FeetOffset = new Vector2(1f, 1f),
			ShadowOffset = new Vector2(1f, -1f),
			ShadowScale = new Vector3(1.5f, 1f, 1f)
		};

		/// <summary>
		/// Sets no MoveSpeed, Damage or KnockBackForce, so it takes the defaults 2, 1 and 1.
		/// CanFreeze stays true and FreezeTime stays 3.
		/// </summary>
		public static readonly ConstantTypes.Enemy Fishbunjin = new ConstantTypes.Enemy
		{
			StartingHealth = 3,
			IsKnockable = false,
			InvincibleTime = 1.5f,
			PercentageOfHeartDrops = 0f,
			FeetOffset = new Vector2(1f, 1f),
			ShadowOffset = new Vector2(1f, -1f),
			ShadowScale = new Vector3(1.5f, 1f, 1f)
		};

		/// <summary>
		/// PhaseHealths has eight entries (4, 4, 4, 6, 6, 6, 8, 8) summing to 46, and the first
		/// equals StartingHealth 4. The Max counts range from 2 to 4, with FireMaxBombs the only 4.
		/// InvincibleTime 1 is lower than the 1.5 of the other entries with this pattern.
		/// </summary>
		public static readonly ConstantTypes.Enemies.MechaItan MechaItan = new ConstantTypes.Enemies.MechaItan
		{
			StartingHealth = 4,
			MoveSpeed = 3f,
			IntroMoveSpeed = 1.5f,
			IsKnockable = false,
			CanFreeze = false,
			FreezeTime = 0f,
			InvincibleTime = 1f,
			Damage = 1,
			KnockBackForce = 1.5f,
			PercentageOfHeartDrops = 0f,
			FeetOffset = new Vector2(1f, 1f),
			ShadowOffset = new Vector2(1f, -1f),
			ShadowScale = new Vector3(1.5f, 1f, 1f),
			ShadowAlpha = 0.5f,
			PhaseHealths = new[] { 4, 4, 4, 6, 6, 6, 8, 8 },
			FireMaxBombs = 4,
			FireIceMaxBombs = 3,
			FireIceMaxPancakes = 2,
			FirePortalMaxBombs = 3,
			FirePortalMaxPetalslugs = 2,
			IceMaxBombs = 3,
			IceMaxFishbuns = 3,
			PortalIceMaxPetalslugs = 2,
			PortalMaxTitans = 2
		};
	}
}

using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Core.Collision;
using UnityEngine;
using World.Settings;

// The game's prefabs, built as Unity's importer builds them from the prefab files: the ones loaded by resource path
// are registered with the engine, the ones that scenes hold are handed to the fields that hold them.
public static class Prefabs
{
	// Each sprite of Resources/Sprites.txt as Resources/Sprites/<name>, and the effects the rooms load.
	public static void Register()
	{
		// A "sprite" line flushes the previous definition and starts a new one. "anim" lines join
		// the current one. An "anim" line before any "sprite" line has no definition to join and
		// throws. Lines with other first words are ignored.
		List<string[]> definition = null;
		foreach (string[] words in SpriteResource.DataLines)
		{
			if (words[0] == "sprite")
			{
				RegisterSprite(definition);
				definition = new List<string[]> { words };
			}
			else if (words[0] == "anim")
			{
				definition.Add(words);
			}
		}
		// Flushes the last definition. With no sprite lines at all, definition is still null and
		// RegisterSprite does nothing.
		RegisterSprite(definition);

		// The sand system is reachable only through the mainpath1 particle; it isn't registered on
		// its own.
		UnityEngine.ParticleSystem sand = Build("Sand Particle", go => go.AddComponent<UnityEngine.ParticleSystem>()).GetComponent<UnityEngine.ParticleSystem>();
		EngineHost.RegisterPrefab("Rooms/FX/mainpath1_particle", Build("mainpath1_particle", go => Scenes.Set(go.AddComponent<WorldParticle>(), "_particlePrefab", sand)));
	}

	// The room-object prefabs of WorldFactorySettings, one for each ObjectType the world data uses.
	public static PrefabListItem[] RoomObjects()
	{
		// Built once; the Room prefab's fields point at these shared prefabs.
		WallShadow wallShadow = Build("Wall Shadow", go => go.AddComponent<WallShadow>()).GetComponent<WallShadow>();
		Renderer floor = Build("Floor", go => Drawn(go.AddComponent<MeshRenderer>())).GetComponent<Renderer>();
		AudioSource[] unlockSounds = { Sound("TriggerUnlock") };
		GameObject room = Build("Room", go =>
		{
			LightMap lightMap = Scenes.Add<LightMap>(go, "Light Map");
			Drawn(lightMap.gameObject.AddComponent<MeshRenderer>());
			WallShadowMap wallShadowMap = Scenes.Add<WallShadowMap>(go, "Wall Shadows");
			Scenes.Set(wallShadowMap, "_shadowPrefab", wallShadow);
			Scenes.Set(go.AddComponent<Room>(), new object[]
			{
				"_lightMap", lightMap,
				"_wallShadowMap", wallShadowMap,
				"_floorPrefab", floor,
				"_triggerUnlockSounds", unlockSounds,
			});
		});

		// Built before Ittle so her wand and target fields can point at them.
		IceBullet iceBullet = IceBullet();
		TeleportBolt bolt = Shot<TeleportBolt>("Portal Bolt", CollisionTags.Thrown, CollisionTags.Wall | CollisionTags.Block | CollisionTags.Obstacle | CollisionTags.Enemy | CollisionTags.Boss | CollisionTags.Thrown);
		TeleportTarget portalBlock = PortalBlock();
		AudioSource[] placeSounds = Sounds("PortalBlockPlace");
		AudioSource[] sandSounds = Sounds("PortalBlockSand");
		SpeechBubble speechBubble = SpeechBubble();
		Player player = Build("Ittle", go =>
		{
			// The body is a child at Ittle's position (Character's knock-back counts its local position as an offset). Twice
			// the glide offsets wide and high, with her feet in its middle, it glides round a wall into a gap her feet are in.
			RectCollider body = Scenes.Add<RectCollider>(go, "Body");
			body.Width = 0.6f;
			body.Height = 0.6f;
			// Her body is tagged Player and Character and stops at walls, blocks and spikes.
			// OldManBody relies on the Block part of this.
			body.ChangeTags(CollisionTags.Player | CollisionTags.Character, CollisionTags.Wall | CollisionTags.Block | CollisionTags.Spikes);
			Scenes.Set(go.AddComponent<Character>(), "_bodyCollider", body);
			IceWand iceWand = Scenes.Add<IceWand>(go, "Ice Wand");
			Scenes.Set(iceWand, "_bulletPrefab", iceBullet);
			TeleportWand teleportWand = Scenes.Add<TeleportWand>(go, "Portal Wand");
			Scenes.Set(teleportWand, "_boltPrefab", bolt);
			TeleportWandTarget teleportTarget = Scenes.Add<TeleportWandTarget>(go, "Portal Block");
			Scenes.Set(teleportTarget, new object[] { "_targetPrefab", portalBlock, "_teleportHitFloor", placeSounds, "_teleportHitSand", sandSounds });
			Scenes.Set(go.AddComponent<Player>(), new object[]
			{
				"_stick", Weapon<Stick>(go, "Stick"),
				"_fireSword", Weapon<FireSword>(go, "Fire Sword"),
				"_iceWand", iceWand,
				"_teleportWand", teleportWand,
				"_teleportTarget", teleportTarget,
				"_speechBubblePrefab", speechBubble,
			});
		}).GetComponent<Player>();

		GameObject playerSpawn = Build("Player Spawn", go => Scenes.Set(go.AddComponent<PlayerSpawn>(), "_playerPrefab", player));
		GameObject animatedTile = Build("Animated Tile", go => go.AddComponent<AnimatedTile>());

		// Order matters here. BossRoomObjects takes the first Bomb, Fishbun, Pancake, Block and
		// others from this array with First(). That call throws if a type is missing, and picks
		// the earliest match if types derive from one another.
		PrefabListItem[] objects = new PrefabListItem[]
		{
			room.GetComponent<Room>(),
			playerSpawn.GetComponent<PlayerSpawn>(),
			animatedTile.GetComponent<AnimatedTile>(),
			Bodied<Block>("Block", CollisionTags.Block),
			PushBlock(),
			Bodied<NewDoor>("Door", CollisionTags.Wall),
			Bodied<ZoneDoor>("Zone Door", CollisionTags.Wall),
			Build("Stair", go => go.AddComponent<NewStair>()).GetComponent<NewStair>(),
			Warp(),
			PressurePad(),
			Crystal(),
			FireBasin(),
			Bomb(),
			Bodied<BombBlock>("Bomb Block", CollisionTags.Block),
			Chest(),
			Sign(speechBubble),
			Build("Remarkable", go => go.AddComponent<Remarkable>()).GetComponent<Remarkable>(),
		}.Concat(EnemyRoomObjects()).ToArray();
		// Bosses come last because they reuse prefabs from objects.
		return objects.Concat(BossRoomObjects(objects)).ToArray();
	}

	// What an enemy's body is stopped by: the room's solid parts.
	private const CollisionTags Solid = CollisionTags.Wall | CollisionTags.Block | CollisionTags.BlockReserver | CollisionTags.Obstacle | CollisionTags.Pit;
	// What an enemy's hurt box reacts to: weapons and explosions, and the ice wand's shot under each name its enemies
	// freeze from.
	private const CollisionTags HurtBy = CollisionTags.Weapon | CollisionTags.Ground | CollisionTags.Freeze | CollisionTags.Ice | CollisionTags.FreezeKill | CollisionTags.HookshotSolid;
	// An explosion's tags: enemies take it for a weapon (a bomb's when its parent carries the Bomb), the old man for a
	// sword, the Turnip for the ground.
	private const CollisionTags Explosion = CollisionTags.Weapon | CollisionTags.PlayerWeapon | CollisionTags.Sword | CollisionTags.Ground;
	/// <summary>
	/// Enemy shots stop at walls and blocks and hit Ittle. They don't collide with obstacles or
	/// pits.
	/// </summary>
	private const CollisionTags EnemyShotHits = CollisionTags.Wall | CollisionTags.Block | CollisionTags.Player;

	// The enemies of the world data, each with what it shoots.
	private static PrefabListItem[] EnemyRoomObjects()
	{
		// One heart prefab and one set of sound fields serve every enemy below.
		Heart heart = Heart();
		object[] sounds = EnemySounds();
		Thorn thorn = Shot<Thorn>("Thorn", CollisionTags.EnemyWeapon, EnemyShotHits);
		Laser laser = Shot<Laser>("Laser", CollisionTags.EnemyWeapon, EnemyShotHits);
		Scenes.Set(laser, "_hitSounds", Sounds("LaserHit"));
		Axe axe = Axe();
		SpeechBubble speechBubble = SpeechBubble();
		// Name and value pairs, appended to the field lists of the enemies that deflect hits.
		object[] deflectSounds = { "_stickDeflectSounds", Sounds("StickDeflect"), "_swordDeflectSounds", Sounds("SwordDeflect") };

		return new PrefabListItem[]
		{
			Enemy<Cactus>("Cactus", Solid | CollisionTags.Player, heart, sounds, go => new object[]
			{
				"_constants", new Core.ConstantTypes.Enemies.Cactus(), "_thornPrefab", thorn,
				"_shootingSounds", Sounds("CactusShoot"), "_movementSounds", Sounds("CactusHop"), "_wakeupSound", Sound("CactusWake"),
			}),
			Enemy<Titan>("Titan", Solid | CollisionTags.Player, heart, sounds, go => new object[]
			{
				"_pushable", Pushable(go), "_reserver", Reserver(go), "_hitGroundSounds", Sounds("TitanHitGround"), "_flyingSounds", Sounds("TitanFly"),
				"_iceBlockStopSounds", Sounds("IceBlockStop"), "_icePushSound", Sounds("IceBlockPush"), "_pushSound", Sounds("BlockPush"),
			}.Concat(deflectSounds).ToArray()),
			Enemy<JennyRichBlue>("Jenny Rich Blue", Solid | CollisionTags.Player, heart, sounds, go => new object[]
			{
				"_laserPrefab", laser, "_chargeSounds", Sounds("JennyCharge"), "_dizzySounds", Sounds("JennyDizzy"),
				"_shootsSounds", Sounds("JennyShoot"), "_startsChargingSounds", Sounds("JennyStartCharge"),
			}),
			Enemy<JennyRichGreen>("Jenny Rich Green", Solid | CollisionTags.Player, heart, sounds, go => new object[] { "_attackSounds", Sounds("JennyHit") }),
			Enemy<JennyRichYellow>("Jenny Rich Yellow", Solid | CollisionTags.Player, heart, sounds, go => new object[] { "_axePrefab", axe, "_throwSounds", Sounds("JennyThrow") }),
			Enemy<OldMan>("Old Man", CollisionTags.Sword | CollisionTags.Freeze, heart, sounds, go => new object[]
			{
				"_bodyCollider", OldManBody(go), "_speechBubblePrefab", speechBubble, "_explosionCollider", Box(go, "Explosion", 3f, Explosion, CollisionTags.None, Vector2.zero),
				"_oldManBurningSounds", Sounds("OldManBurn"), "_oldManExplodingSounds", Sounds("Explosion"), "_swingSounds", Sounds("OldManSwing"),
				"_stickDeflectSounds", Sounds("StickDeflect"),
			}),
			Enemy<Pancake>("Pancake", Solid | CollisionTags.Player, heart, sounds, go => new object[]
			{
				"_reserver", Reserver(go), "_eatBombSounds", Sounds("PancakeEat"), "_moveSounds", Sounds("PancakeMove"),
			}),
			Enemy<PetalSlug>("Petal Slug", Solid | CollisionTags.Player, heart, sounds, go => new object[]
			{
				"_thornPrefab", thorn, "_chargingSounds", Sounds("PetalSlugCharge"), "_shootingSounds", Sounds("PetalSlugShoot"), "_movementSounds", Sounds("PetalSlugMove"),
			}.Concat(deflectSounds).ToArray()),
			Enemy<Fishbun>("Fishbun", Solid | CollisionTags.Character, heart, sounds, go => new object[]
			{
				"_reserver", Reserver(go), "_movesInsideSounds", Sounds("FishbunMove"), "_movesOutsideSounds", Sounds("FishbunMove"), "_movesVoiceSounds", Sounds("FishbunVoice"),
			}),
			Enemy<FlopFlop>("FlopFlop", Solid, heart, sounds, go => new object[]
			{
				"_constants", new Core.ConstantTypes.Enemies.FlopFlop(),
				"_attackCollider", Box(go, "Attack", 1f, CollisionTags.EnemyWeapon, CollisionTags.Player | CollisionTags.PlayerWeapon | CollisionTags.HookshotSolid),
				"_spinningSound", Sounds("FlopFlopSpin"), "_voiceSounds", Sounds("FlopFlopVoice"), "_minVoiceTime", 0.5f,
			}),
			Enemy<Ghost>("Ghost", CollisionTags.None, heart, sounds, go => new object[]
			{
				"_captureIttleSounds", Sounds("GhostCapture"), "_floatsDownSounds", Sounds("GhostFloatDown"), "_floatsSounds", Sounds("GhostFloat"),
				"_floatsUpSounds", Sounds("GhostFloatUp"), "_flySounds", Sounds("GhostFly"), "_laughSound", Sounds("GhostLaugh"),
			}),
			Enemy<Turnip>("Turnip", Solid | CollisionTags.Crystal, heart, sounds, go => new object[]
			{
				"_attackCollider", Box(go, "Attack", 1f, CollisionTags.Hazard, CollisionTags.Player | CollisionTags.Ground),
				"_reserver", Reserver(go), "_hitWallSound", Sounds("TurnipHitWall"), "_spinningSound", Sounds("TurnipSpin"),
			}),
			Enemy<Turdinacart>("Turdinacart", CollisionTags.Block, heart, sounds, go => new object[]
			{
				"_collider", go.GetComponent<Character>().Collider,
				"_attackCollider", Box(go, "Attack", 1f, CollisionTags.EnemyWeapon, CollisionTags.Player),
				"_explosionCollider", Box(go, "Explosion", 3f, Explosion, CollisionTags.None), "_magmaBallPrefab", MagmaBall(),
				"_particleSystem1", Scenes.Add<UnityEngine.ParticleSystem>(go, "Sparks 1"), "_particleSystem2", Scenes.Add<UnityEngine.ParticleSystem>(go, "Sparks 2"),
				"_explosionSound", Sound("Explosion"), "_crashesIntoWallSound", Sounds("CartCrash"), "_railingSounds", Sounds("CartRail"),
				"_shootSounds", Sounds("CartShoot"), "_railTurningSounds", Sounds("CartTurn"),
			}),
			Enemy<Picerate>("Picerate", Solid | CollisionTags.Player, heart, sounds, go => new object[]
			{
				"_attackSound", Sounds("PicerateAttack"), "_moveSound", Sounds("PicerateMove"),
				"_blockStickSounds", Sounds("StickDeflect"), "_blockSwordSounds", Sounds("SwordDeflect"),
			}),
		};
	}

	private static object[] EnemySounds()
	{
		return new object[]
		{
			"_freezeSound", Sounds("EnemyFreeze"), "_unfreezeSound", Sound("EnemyUnfreeze"), "_iceBreakSound", Sounds("IceBreak"),
			"_damagedBySwordSound", Sounds("EnemyHitSword"), "_damagedByStickSound", Sounds("EnemyHitStick"),
			"_damagedByExplosionSound", Sounds("EnemyHitExplosion"), "_spawnDespawnSmokeSounds", Sounds("EnemySmoke"), "_deathSounds", Sounds("EnemyDie"),
		};
	}

	// The bosses with what they shoot and drop, and the event that TheRuby's switches run. They take the enemies, bombs,
	// blocks and fire basins of the other room objects.
	private static PrefabListItem[] BossRoomObjects(PrefabListItem[] objects)
	{
		// Built again rather than shared with EnemyRoomObjects, so the bosses get their own sound
		// prefabs.
		object[] sounds = EnemySounds();
		object[] deflectSounds = { "_stickDeflectSounds", Sounds("StickDeflect"), "_swordDeflectSounds", Sounds("SwordDeflect") };
		// First() throws InvalidOperationException if objects lacks one of these types.
		Bomb bomb = objects.OfType<Bomb>().First();
		Fishbun fishbun = objects.OfType<Fishbun>().First();
		Pancake pancake = objects.OfType<Pancake>().First();
		AudioSource flash = Sound("BossFlash");
		AudioSource fadeIn = Sound("BossFadeIn");
		AudioSource dies = Sound("BossDies");
		AudioSource[] lands = Sounds("BossLands");

		return new PrefabListItem[]
		{
			Build("Triggered Event", go => go.AddComponent<TriggeredEvent>()).GetComponent<TriggeredEvent>(),
			Boss<TheRuby>("The Ruby", CollisionTags.Weapon, sounds, go => new object[]
			{
				"_attackCollider", Box(go, "Attack", 2f, CollisionTags.EnemyWeapon, CollisionTags.Player, Vector2.one),
				"_bombPrefab", bomb, "_fishbunPrefab", fishbun, "_pancakePrefab", pancake,
				"_introFlashSound", flash, "_attackSound", Sounds("BossAttack"), "_diesSound", dies, "_enemiesLandSound", lands[0],
				"_parrySound", Sounds("SwordDeflect"), "_startChargeSound", Sounds("BossCharge"), "_bombAppearsSound", Sound("BombAppears"),
				"_landsSound", lands[0], "_movingSound", Sounds("BossMove"), "_chargeAlertSounds", Sounds("BossAlert"),
			}),
			Boss<DeerJenny>("Deer Jenny", HurtBy, sounds, go => new object[]
			{
				"_magicOrbPrefab", MagicOrb(), "_magicBulletPrefab", MagicBall<DeerJennyMagicBall>("Deer Jenny Ball", new object[]
				{
					"_hitPlayerSounds", Sounds("MagicBall"), "_hitBossSounds", Sounds("BossHurt"), "_despawnSound", Sound("MagicBall"),
					"_loopSound", Sound("MagicBallLoop"), "_teleportSound", Sound("MagicBall"),
				}), "_beamPrefab", Beam(),
				"_staffParticle", Scenes.Add<UnityEngine.ParticleSystem>(go, "Staff"), "_ballParticle", Scenes.Add<UnityEngine.ParticleSystem>(go, "Ball"),
				"_magicOffset", new[] { new Vector2(-5f, 1f), new Vector2(6f, 1f), new Vector2(-5f, -4f), new Vector2(6f, -4f), new Vector2(0.5f, -5f), new Vector2(-3f, 2f), new Vector2(4f, 2f) },
				"_introFlashSound", flash, "_fadingInSound", fadeIn, "_beamSpawnSound", Sound("BeamSpawn"), "_beamSound", Sound("Beam"),
				"_beamDissapearSound", Sound("BeamVanish"), "_summonOrbSound", Sounds("MagicOrb"), "_bulletChargeSound", Sounds("BossCharge"),
				"_shootBulletSound", Sounds("BossShoot"), "_spawnStaticFireSound", Sound("MagicOrb"), "_diesSound", dies,
			}.Concat(deflectSounds).ToArray()),
			Boss<TheLichousTurnip>("The Lichous Turnip", HurtBy, sounds, go =>
			{
				MeshRenderer glow = Scenes.Add<MeshRenderer>(go, "Glow");
				Drawn(glow);
				glow.enabled = false;
				glow.gameObject.AddComponent<Animation>();
				GameObject orbs = Scenes.Add<Transform>(go, "Orbs").gameObject;
				return new object[]
				{
					"_magicBallPrefab", MagicBall<TheLichousMagicBall>("Lichous Ball", new object[] { "_hitSounds", Sounds("MagicBall") }),
					"_fireBallPrefab", Shot<TheLichousFireBall>("Lichous Fire Ball", CollisionTags.EnemyWeapon, EnemyShotHits),
					"_leftHandParticles", Scenes.Add<UnityEngine.ParticleSystem>(go, "Left Hand"), "_rightHandParticles", Scenes.Add<UnityEngine.ParticleSystem>(go, "Right Hand"),
					"_glowRenderer", glow, "_orbParent", orbs.transform,
					"_orbs", new[] { Orb(orbs, "Orb 1"), Orb(orbs, "Orb 2"), Orb(orbs, "Orb 3") },
					"_introFlashSound", flash, "_fadingInSound", fadeIn, "_diesSound", dies, "_chargingMagicBallSound", Sounds("BossCharge"),
					"_shootingFireballsSound", Sounds("BossShoot"), "_takesDamageSound", Sounds("BossHurt"), "_burningLoopSounds", Sounds("OrbBurn"),
					"_extinguishedSound", Sound("OrbOut"), "_chargeIntoBlowSound", Sound("BossCharge"), "_getsHitByIceWhenBurningSounds", Sounds("OrbOut"),
					"_startsBurningSounds", Sounds("OrbBurn"),
				}.Concat(deflectSounds).ToArray();
			}),
			Boss<MechaItan>("Mecha Itan", CollisionTags.Weapon, sounds, go => new object[]
			{
				"_damageBox", Box(go, "Damage", 2f, CollisionTags.EnemyWeapon, CollisionTags.Player, Vector2.one),
				"_pancakePrefab", pancake, "_bombPrefab", bomb, "_fishbunPrefab", fishbun, "_oldmanPrefab", objects.OfType<OldMan>().First(),
				"_titanPrefab", objects.OfType<Titan>().First(), "_petalSlugPrefab", objects.OfType<PetalSlug>().First(),
				"_fireBasinPrefab", objects.OfType<FireBasin>().First(), "_pushBlockPrefab", objects.OfType<PushBlock>().First(),
				"_blockPrefab", objects.OfType<Block>().First(), "_magmaBallPrefab", MagmaBall(),
				"_shadowPrefab", Resources.Load(SpriteResource.Folder + "ShadowBlob"), "_speechBubblePrefab", SpeechBubble(),
				"_introFlashSound", flash, "_fadingInSound", fadeIn, "_enemiesLandSounds", lands, "_fireLandsSounds", lands, "_titanLandsSounds", lands,
				"_movingSounds", Sounds("BossMove"), "_shootSounds", Sounds("BossShoot"),
			}),
			Boss<Fishbunjin>("Fishbunjin", CollisionTags.EnemyWeapon, sounds, go => new object[]
			{
				"_dumbbellPrefab", Dumbbell("Fishbunjin Dumbbell", false), "_bellPrefab", Dumbbell("Fishbunjin Bell", true),
			}),
		};
	}

	// The Fishbunjin's dumbbell, or its bell (which homes in on Ittle and stays until the boss kills it): it flies over
	// walls, turned by its thrower's bounds, hurts Ittle and is sent back by her weapon.
	private static FishbunjinDumbbell Dumbbell(string name, bool bell)
	{
		return Build(name, go =>
		{
			RectCollider collider = go.AddComponent<RectCollider>();
			// Half a tile square, on the dumbbell's own position.
			collider.Width = collider.Height = 0.5f;
			// Colliding with PlayerWeapon is what lets a swing send it back.
			collider.ChangeTags(CollisionTags.EnemyWeapon, CollisionTags.Player | CollisionTags.PlayerWeapon);
			// The one flag sets both _dontRemove and _isHoming, so only the bell homes and stays.
			Scenes.Set(go.AddComponent<FishbunjinDumbbell>(), new object[]
			{
				"_collider", collider, "_bounceSound", Sounds("ShotBounce"), "_hitPlayerSounds", Sounds("DumbbellHit"),
				"_despawnSounds", Sounds("DumbbellBurst"), "_dontRemove", bell, "_isHoming", bell,
			});
		}).GetComponent<FishbunjinDumbbell>();
	}

	// A boss: an enemy of 2 x 2 tiles, stopped by the room's solid parts and Ittle, whose hurt box (tagged Boss, what a
	// shot sent back hurts) reacts to hurtBy. It drops no heart.
	private static T Boss<T>(string name, CollisionTags hurtBy, object[] sounds, System.Func<GameObject, object[]> parts) where T : Enemy
	{
		return Enemy<T>(name, Solid | CollisionTags.Player, null, sounds, go =>
		{
			// Runs inside Enemy's parts callback, after the body and the "Hurt Box" child exist.
			RectCollider body = go.GetComponent<Character>().Collider;
			RectCollider hurtBox = go.transform.Find("Hurt Box").GetComponent<RectCollider>();
			// The hurt box keeps the localPosition Box gave it for 1 tile, its corner at the
			// parent's position. So both 2-tile boxes reach 2 tiles right and down from there.
			body.Width = body.Height = hurtBox.Width = hurtBox.Height = 2f;
			// Replaces the Enemy tag the hurt box was given: it becomes Boss and reacts to hurtBy
			// instead of HurtBy.
			hurtBox.ChangeTags(CollisionTags.Boss, hurtBy);
			return parts(go);
		});
	}

	// An orb that burns round TheLichousTurnip while it chases Ittle.
	private static UnityEngine.ParticleSystem Orb(GameObject parent, string name)
	{
		UnityEngine.ParticleSystem orb = Scenes.Add<UnityEngine.ParticleSystem>(parent, name);
		// Stays off until the boss starts it.
		orb.playOnAwake = false;
		return orb;
	}

	// A magic ball that a weapon sends back: its collider, particles, bounce sound and the fields of its sounds.
	private static T MagicBall<T>(string name, object[] sounds) where T : Projectile
	{
		AudioSource[] bounceSounds = Sounds("ShotBounce");
		return Build(name, go =>
		{
			RectCollider collider = go.AddComponent<RectCollider>();
			collider.Width = collider.Height = 0.5f;
			// Colliding with PlayerWeapon, as well as what enemy shots hit, is what lets a weapon
			// send it back.
			collider.ChangeTags(CollisionTags.EnemyWeapon, EnemyShotHits | CollisionTags.PlayerWeapon);
			Scenes.Add<UnityEngine.ParticleSystem>(go, "Particles");
			T ball = go.AddComponent<T>();
			Scenes.Set(ball, new object[] { "_collider", collider, "_bounceSound", bounceSounds });
			// The caller's sound fields are set after the shared ones.
			Scenes.Set(ball, sounds);
		}).GetComponent<T>();
	}

	// DeerJenny's orb: it shoots bullets at Ittle.
	private static MagicOrb MagicOrb()
	{
		MagicOrbBullet bullet = Build("Magic Orb Bullet", go =>
		{
			RectCollider collider = go.AddComponent<RectCollider>();
			// A quarter-tile collider on the bullet's own position.
			collider.Width = collider.Height = 0.25f;
			collider.ChangeTags(CollisionTags.EnemyWeapon, EnemyShotHits);
			Scenes.Set(go.AddComponent<MagicOrbBullet>(), new object[] { "_collider", collider, "_particles", Scenes.Add<UnityEngine.ParticleSystem>(go, "Particles") });
		}).GetComponent<MagicOrbBullet>();
		return Build("Magic Orb", go =>
		{
			Scenes.Add<UnityEngine.ParticleSystem>(go, "Orb");
			Scenes.Set(go.AddComponent<MagicOrb>(), "_bulletPrefab", bullet);
		}).GetComponent<MagicOrb>();
	}

	// DeerJenny's beam: turned by its rotate object, drawn by its mesh as long as the scale object's x.
	private static Beam Beam()
	{
		return Build("Beam", go =>
		{
			GameObject rotate = Scenes.Add<Transform>(go, "Rotate").gameObject;
			GameObject scale = Scenes.Add<Transform>(rotate, "Scale").gameObject;
			MeshFilter mesh = Scenes.Add<MeshFilter>(scale, "Mesh");
			Drawn(mesh.gameObject.AddComponent<MeshRenderer>());
			Scenes.Set(go.AddComponent<Beam>(), new object[] { "_material", new Material(), "_rotateObject", rotate, "_scaleObject", scale, "_meshFilter", mesh });
		}).GetComponent<Beam>();
	}

	// An enemy as its prefab holds it: Character with its body collider (tagged Enemy, stopped by bodyCollidesWith),
	// a hurt box over the body, the heart it may drop, its sounds and the fields of its own parts.
	private static T Enemy<T>(string name, CollisionTags bodyCollidesWith, Heart heart, object[] sounds, System.Func<GameObject, object[]> parts) where T : Enemy
	{
		return Build(name, go =>
		{
			RectCollider body = Scenes.Add<RectCollider>(go, "Body");
			// Solid includes BlockReserver, so enemy bodies stay off tiles that a mover has
			// reserved.
			body.ChangeTags(CollisionTags.Enemy, bodyCollidesWith);
			Character character = go.AddComponent<Character>();
			Scenes.Set(character, "_bodyCollider", body);
			T enemy = go.AddComponent<T>();
			Scenes.Set(enemy, new object[]
			{
				"_position2D", go.GetComponent<Position2D>(), "_character", character, "_heartPrefab", heart,
				"_hurtBox", Box(go, "Hurt Box", 1f, CollisionTags.Enemy, HurtBy),
			});
			Scenes.Set(enemy, sounds);
			// Runs last, so parts can find the Character, its body and the "Hurt Box" child.
			Scenes.Set(enemy, parts(go));
		}).GetComponent<T>();
	}

	// A child collider of size x size tiles, centred on the parent's tile (whose top-left corner is the parent's
	// position) or on the point middle from the parent.
	private static RectCollider Box(GameObject parent, string name, float size, CollisionTags tags, CollisionTags collidesWith, Vector2? middle = null)
	{
		RectCollider box = Scenes.Add<RectCollider>(parent, name);
		Vector2 centre = middle ?? new Vector2(0.5f, 0.5f);
		// localPosition is the box's top-left corner, and local y points up, so centre.y counts
		// downward. Size 1 with the default middle gives (0, 0), the parent's tile. Size 3 gives
		// (-1, 1), the 3 x 3 tiles around that tile. Size 3 with middle zero gives (-1.5, 1.5),
		// centred on the parent's position.
		box.transform.localPosition = new Vector3(centre.x - size / 2f, size / 2f - centre.y, 0f);
		box.Width = box.Height = size;
		box.ChangeTags(tags, collidesWith);
		return box;
	}

	// The old man stands in the middle of his tile, and his body and hurt box with him; the body stops Ittle.
	private static RectCollider OldManBody(GameObject oldMan)
	{
		RectCollider body = oldMan.GetComponent<Character>().Collider;
		// Both get (-0.5, 0.5), the spot Box gives a 1-tile box with middle zero, which centres
		// them on the old man's position.
		body.transform.localPosition = oldMan.transform.Find("Hurt Box").localPosition = new Vector3(-0.5f, 0.5f, 0f);
		// Adds Block to the body's own tags. Ittle's body collides with Block, so she stops at
		// him.
		body.CollisionTags |= CollisionTags.Block;
		return body;
	}

	// The collider with which a tile-by-tile mover keeps the tile it moves to.
	private static RectCollider Reserver(GameObject parent)
	{
		// Tagged BlockReserver and colliding with nothing. BlockReserver is in Solid, so other
		// enemies' bodies stop at the reserved tile.
		return Box(parent, "Reserver", 1f, CollisionTags.BlockReserver, CollisionTags.None);
	}

	// What a Titan turns into when it freezes: an ice block to push.
	private static Pushable Pushable(GameObject parent)
	{
		Pushable pushable = parent.AddComponent<Pushable>();
		Scenes.Set(pushable, "_containerPrefab", Container());
		return pushable;
	}

	// Jenny Rich Yellow's axe: thrown from her feet, it flies half a tile above the ground.
	private static Axe Axe()
	{
		// The 0.25 collider with middle (0.125, -0.375) lands at localPosition (0, 0.5): level
		// with the axe's x, half a tile above.
		return Build("Axe", go => Scenes.Set(go.AddComponent<Axe>(), new object[]
		{
			"_collider", Box(go, "Collider", 0.25f, CollisionTags.EnemyWeapon, EnemyShotHits, new Vector2(0.125f, -0.375f)), "_bounceSound", Sounds("ShotBounce"),
			"_loopSound", Sounds("AxeSpin"), "_impactSound", Sounds("AxeImpact"), "_impactCharacterSound", Sounds("AxeHitIttle"),
		})).GetComponent<Axe>();
	}

	// The Turdinacart's shot: it flies at Ittle's feet and bursts there, its blast a tile round that point; Ittle's body
	// reacts to it as to spikes.
	private static MagmaBall MagmaBall()
	{
		return Build("Magma Ball", go =>
		{
			MagmaBall ball = go.AddComponent<MagmaBall>();
			// The blast box, size 1 with middle zero, sits at (-0.5, 0.5), centred where the ball
			// bursts. Its Spikes tag is what Ittle's body reacts to.
			Scenes.Set(ball, new object[]
			{
				"_plane", Scenes.Add<Transform>(go, "Plane").gameObject, "_explosionCollider", Box(go, "Explosion", 1f, CollisionTags.EnemyWeapon | CollisionTags.Spikes, CollisionTags.None, Vector2.zero),
				"_explosionSounds", Sounds("Explosion"), "_flyingSounds", Sounds("MagmaBallFly"),
			});
		}).GetComponent<MagmaBall>();
	}

	// A chest and a sign stand in Ittle's way; she opens the chest by walking into it.
	private static Chest Chest()
	{
		return Build("Chest", go =>
		{
			RectCollider body = go.AddComponent<RectCollider>();
			// Tagged Block so Ittle stops at it, and collides with Player so it notices her
			// walking in.
			body.ChangeTags(CollisionTags.Block, CollisionTags.Player);
			Scenes.Set(go.AddComponent<Chest>(), "_bodyCollider", body);
		}).GetComponent<Chest>();
	}

	private static Sign Sign(SpeechBubble speechBubble)
	{
		return Build("Sign", go =>
		{
			RectCollider body = go.AddComponent<RectCollider>();
			// Only the body's own tag is set; Ittle stops at it as at a block.
			body.CollisionTags = CollisionTags.Block;
			Scenes.Set(go.AddComponent<Sign>(), new object[] { "_bodyCollider", body, "_speechBubblePrefab", speechBubble });
		}).GetComponent<Sign>();
	}

	// A room object with its body collider, tagged tags.
	private static T Bodied<T>(string name, CollisionTags tags) where T : PrefabListItem
	{
		return Build(name, go =>
		{
			RectCollider body = go.AddComponent<RectCollider>();
			// Sets only the body's own tags; what it collides with is left as RectCollider has it.
			body.CollisionTags = tags;
			Scenes.Set(go.AddComponent<T>(), "_bodyCollider", body);
		}).GetComponent<T>();
	}

	private static Warp Warp()
	{
		AudioSource[] sounds = { Sound("Warp") };
		return Build("Warp", go => Scenes.Set(go.AddComponent<Warp>(), "_warpSounds", sounds)).GetComponent<Warp>();
	}

	private static PressurePad PressurePad()
	{
		AudioSource[] onSounds = { Sound("PressurePadOn") };
		AudioSource[] offSounds = { Sound("PressurePadOff") };
		return Build("Pressure Pad", go =>
		{
			RectCollider trigger = go.AddComponent<RectCollider>();
			trigger.ChangeTags(CollisionTags.Plate, CollisionTags.Player | CollisionTags.Plate);
			go.AddComponent<Animation>();
			Scenes.Set(go.AddComponent<PressurePad>(), new object[]
			{
				"_triggerCollider", trigger,
				"_glowParent", Scenes.Add<Transform>(go, "Glow"),
				"_stepOnSounds", onSounds,
				"_stepOffSounds", offSounds,
			});
		}).GetComponent<PressurePad>();
	}

	// A crystal: a block that a weapon or a shot wakes for its ActiveTime.
	private static Crystal Crystal()
	{
		object[] sounds =
		{
			"_bobbingSound", Sound("CrystalBob"), "_sleepSound", Sound("CrystalSleep"), "_activateStickSound", Sounds("CrystalStick"),
			"_activateSwordSound", Sounds("CrystalSword"), "_activateSpellSound", Sounds("CrystalSpell"),
		};
		return Build("Crystal", go =>
		{
			RectCollider trigger = go.AddComponent<RectCollider>();
			// Block makes it solid. PlayerWeapon and Thrown are what wake it, so Ittle's
			// Thrown-tagged shots count as well as her swings.
			trigger.ChangeTags(CollisionTags.Crystal | CollisionTags.Block, CollisionTags.PlayerWeapon | CollisionTags.Thrown);
			Crystal crystal = go.AddComponent<Crystal>();
			Scenes.Set(crystal, "_triggerCollider", trigger);
			Scenes.Set(crystal, sounds);
		}).GetComponent<Crystal>();
	}

	// A burning fire basin with its light (orange, 4 tiles round): the fire sword puts it out.
	private static FireBasin FireBasin()
	{
		AudioSource[] fireSounds = Sounds("FireBasinBurn");
		AudioSource[] extinguishSounds = Sounds("FireBasinExtinguish");
		return Build("Fire Basin", go =>
		{
			RectCollider trigger = go.AddComponent<RectCollider>();
			// The trigger has no tag of its own and reacts only to SwordSpin.
			trigger.ChangeTags(CollisionTags.None, CollisionTags.SwordSpin);
			Scenes.Set(go.AddComponent<LightSource>(), new object[] { "_radius", 4, "_color", new Color(1f, 0.6f, 0.2f, 1f) });
			go.AddComponent<Animation>();
			Scenes.Set(go.AddComponent<FireBasin>(), new object[] { "_triggerCollider", trigger, "_fireSounds", fireSounds, "_fireExtinguishSound", extinguishSounds });
		}).GetComponent<FireBasin>();
	}

	// A bomb: its body (a block that burning weapons light) and the 3 x 3 tiles its explosion covers for a frame.
	private static Bomb Bomb()
	{
		AudioSource[] fuseSounds = Sounds("BombFuse");
		AudioSource[] explosionSounds = Sounds("BombExplosion");
		return Build("Bomb", go =>
		{
			RectCollider body = go.AddComponent<RectCollider>();
			// Block keeps things off the bomb's tile; PlayerWeapon is what lights it.
			body.ChangeTags(CollisionTags.Bomb | CollisionTags.Block, CollisionTags.PlayerWeapon);
			// Size 3 with the default middle gives (-1, 1): the 3 x 3 tiles centred on the bomb's
			// tile.
			RectCollider explosion = Box(go, "Explosion", 3f, Explosion, CollisionTags.None);
			Scenes.Set(go.AddComponent<Bomb>(), new object[] { "_bodyCollider", body, "_explosionCollider", explosion, "_fuseSounds", fuseSounds, "_explosionSounds", explosionSounds });
		}).GetComponent<Bomb>();
	}

	// The particle systems ParticleSystemManager makes by name.
	public static GameObject[] ParticleSystems(params string[] names)
	{
		GameObject[] systems = new GameObject[names.Length];
		for (int i = 0; i < names.Length; i++)
		{
			// Each GameObject is named after its entry. ParticleSystemManager looks prefabs up by
			// that name, so names must be unique.
			systems[i] = Build(names[i], go => go.AddComponent<UnityEngine.ParticleSystem>());
		}
		return systems;
	}

	// The bosses' effects; TheRuby's fire trail burns Ittle like spikes (its collider is the tile round the trail's middle).
	public static GameObject[] BossParticleSystems()
	{
		return ParticleSystems("BossConfetti", "LoadMagicOrb", "EnemyDespawn").Concat(new[] { FireTrail("TheRubyFireTrail"), FireTrail("TheRubyFireTrailVert") }).ToArray();
	}

	private static GameObject FireTrail(string name)
	{
		return Build(name, go =>
		{
			go.AddComponent<UnityEngine.ParticleSystem>();
			// Size 1 with middle zero puts the collider at (-0.5, 0.5), centred on the trail's
			// position.
			Box(go, "Fire", 1f, CollisionTags.Spikes, CollisionTags.None, Vector2.zero);
		});
	}

	public static Sparkle Sparkle()
	{
		AudioSource[] sounds = { Sound("Sparkle") };
		return Build("Sparkle", go => Scenes.Set(go.AddComponent<Sparkle>(), "_sparksSounds", sounds)).GetComponent<Sparkle>();
	}

	// The heart that melted ice blocks and enemies drop.
	internal static Heart Heart()
	{
		AudioSource[] pickupSounds = Sounds("HeartPickup");
		AudioSource[] dropSounds = Sounds("HeartDrop");
		return Build("Heart", go =>
		{
			// A half-tile box at (-0.25, 0.25), centred on the heart's position.
			RectCollider collider = Box(go, "Collider", 0.5f, CollisionTags.None, CollisionTags.Player | CollisionTags.PlayerWeapon, Vector2.zero);
			Scenes.Set(go.AddComponent<Heart>(), new object[] { "_collider", collider, "_pickupSounds", pickupSounds, "_dropSounds", dropSounds });
		}).GetComponent<Heart>();
	}

	public static SpeechBubble SpeechBubble()
	{
		return Build("Speech Bubble", go =>
		{
			ConfigText text = Scenes.Add<ConfigText>(go, "Text");
			Scenes.Set(go.AddComponent<SpeechBubble>(), new object[] { "_text", text, "_tail", Scenes.Add<Transform>(go, "Tail") });
		}).GetComponent<SpeechBubble>();
	}

	// The ice wand's shot, with the ice mirror it makes of the wall it hits.
	private static IceBullet IceBullet()
	{
		AudioSource[] freezeSounds = Sounds("IceMirrorFreeze");
		AudioSource[] breakSounds = Sounds("IceMirrorBreak");
		IceMirror mirror = Build("Ice Mirror", go =>
		{
			RectCollider body = go.AddComponent<RectCollider>();
			body.ChangeTags(CollisionTags.Ice, CollisionTags.Weapon);
			Scenes.Set(go.AddComponent<IceMirror>(), new object[] { "_bodyCollider", body, "_iceFreezeSound", freezeSounds, "_iceBreakSound", breakSounds });
		}).GetComponent<IceMirror>();

		// It freezes under every name the enemies freeze from (Freeze, Ice, FreezeKill, HookshotSolid).
		IceBullet bullet = Shot<IceBullet>("Ice Bullet", CollisionTags.Thrown | CollisionTags.Freeze | CollisionTags.Snow | CollisionTags.Ice | CollisionTags.FreezeKill | CollisionTags.HookshotSolid,
			CollisionTags.Wall | CollisionTags.Block | CollisionTags.Obstacle | CollisionTags.Enemy | CollisionTags.Boss | CollisionTags.TeleportInflated);
		// TeleportInflated in the shot's mask lets it also hit an inflated portal block.
		Scenes.Set(bullet, new object[] { "_iceMirror", mirror, "_flySounds", Sounds("IceBulletFly"), "_iceShotDissapearSounds", Sounds("IceBulletDisappear") });
		return bullet;
	}

	// A projectile of Ittle's with its collider (a quarter tile) and bounce sound.
	private static T Shot<T>(string name, CollisionTags tags, CollisionTags collidesWith) where T : Projectile
	{
		AudioSource[] bounceSounds = Sounds("ShotBounce");
		return Build(name, go =>
		{
			RectCollider collider = go.AddComponent<RectCollider>();
			// A quarter tile, added to the shot itself rather than to a child, so its corner is at
			// the shot's position.
			collider.Width = collider.Height = 0.25f;
			collider.ChangeTags(tags, collidesWith);
			Scenes.Set(go.AddComponent<T>(), new object[] { "_collider", collider, "_bounceSound", bounceSounds });
		}).GetComponent<T>();
	}

	// The portal block that the portal wand's second button places under Ittle.
	private static TeleportTarget PortalBlock()
	{
		GameObject container = Container();
		object[] sounds =
		{
			"_disappearSound", Sounds("PortalBlockDisappear"), "_inflateSound", Sounds("PortalBlockInflate"),
			"_iceBreakSound", Sounds("IceBreak"), "_launchEnemiesSounds", Sounds("EnemiesLaunched"),
			"_freezeSound", Sounds("BlockFreeze"), "_iceBlockStopSounds", Sounds("IceBlockStop"),
			"_icePushSound", Sounds("IceBlockPush"), "_pushSound", Sounds("BlockPush"), "_beamedSound", Sounds("PortalBlockBeamed"),
		};
		return Build("Teleport Target", go =>
		{
			RectCollider collider = go.AddComponent<RectCollider>();
			collider.ChangeTags(CollisionTags.TeleportTarget, CollisionTags.Player | CollisionTags.Enemy | CollisionTags.BlockReserver | CollisionTags.PetSpawned | CollisionTags.Snow);
			Pushable pushable = go.AddComponent<Pushable>();
			Scenes.Set(pushable, "_containerPrefab", container);
			TeleportTarget target = go.AddComponent<TeleportTarget>();
			Scenes.Set(target, new object[] { "_collider", collider, "_pushable", pushable });
			Scenes.Set(target, sounds);
		}).GetComponent<TeleportTarget>();
	}

	// A push block of the world data: it freezes into an ice block and melts, sometimes leaving a heart.
	private static PushBlock PushBlock()
	{
		GameObject container = Container();
		// The push block gets its own heart prefab, separate from the one the enemies drop.
		Heart heart = Heart();
		object[] sounds =
		{
			"_iceBreakSound", Sounds("IceBreak"), "_freezeSound", Sounds("BlockFreeze"), "_iceBlockStopSounds", Sounds("IceBlockStop"),
			"_icePushSound", Sounds("IceBlockPush"), "_pushSound", Sounds("BlockPush"),
		};
		return Build("Push Block", go =>
		{
			RectCollider collider = Scenes.Add<RectCollider>(go, "Collider");
			// Colliding with Freeze lets the ice wand's Freeze-tagged shot freeze it.
			collider.ChangeTags(CollisionTags.Block, CollisionTags.Freeze);
			Pushable pushable = go.AddComponent<Pushable>();
			Scenes.Set(pushable, "_containerPrefab", container);
			PushBlock block = go.AddComponent<PushBlock>();
			Scenes.Set(block, new object[] { "_collider", collider, "_pushable", pushable, "_heartPrefab", heart });
			Scenes.Set(block, sounds);
		}).GetComponent<PushBlock>();
	}

	// What a Pushable puts on the tile it holds: its collider and the reserver of the tile it moves to.
	private static GameObject Container()
	{
		return Build("Pushable Container", go =>
		{
			Scenes.Add<RectCollider>(go, "Collider");
			Scenes.Add<RectCollider>(go, "Reserver");
		});
	}

	private static AudioSource[] Sounds(string name)
	{
		// Every call builds a new sound prefab, so a name used twice gives two prefabs with the
		// same clip.
		return new AudioSource[] { Sound(name) };
	}

	private static GameObject Build(string name, System.Action<GameObject> build)
	{
		return EngineHost.BuildPrefab(name, build);
	}

	// A sound prefab playing Resources/Sounds/<name>.
	internal static AudioSource Sound(string name)
	{
		// Resources.Load returns null for a missing path, and the source is then built with no
		// clip rather than failing.
		AudioClip clip = Resources.Load("Sounds/" + name, typeof(AudioClip)) as AudioClip;
		return Build(name, go => go.AddComponent<AudioSource>().clip = clip).GetComponent<AudioSource>();
	}

	// A renderer with its own blank material, as the prefab file gives it.
	internal static void Drawn(Renderer renderer)
	{
		renderer.sharedMaterial = new Material();
		// Named after the renderer's GameObject.
		renderer.sharedMaterial.name = renderer.name;
	}

	private static T Weapon<T>(GameObject player, string name) where T : MeleeWeapon
	{
		T weapon = Scenes.Add<T>(player, name);
		// The hit box is a child of the weapon, not of Ittle.
		Scenes.Set(weapon, "_hitBox", Scenes.Add<RectCollider>(weapon.gameObject, "Hit Box"));
		return weapon;
	}

	private static void RegisterSprite(List<string[]> definition)
	{
		if (definition == null)
			return;

		// A sprite line reads "sprite <name> <width> <height>"; the last two set the sprite's
		// size.
		string name = definition[0][1];
		EngineHost.RegisterPrefab(SpriteResource.Folder + name, Build(name, go =>
		{
			PackedSprite sprite = go.AddComponent<PackedSprite>();
			Drawn(sprite.GetComponent<Renderer>());
			sprite.SetSize(Float(definition[0][2]), Float(definition[0][3]));

			UVAnimation[] animations = new UVAnimation[definition.Count - 1];
			for (int i = 0; i < animations.Length; i++)
			{
				string[] words = definition[i + 1];
				// An anim line ends with frame count, framerate, and "loop" or some other word.
				// The words between "anim" and those three form the name, so names may hold
				// spaces.
				int last = words.Length - 1;
				int frameCount = int.Parse(words[last - 2], CultureInfo.InvariantCulture);
				Rect[] frames = new Rect[frameCount];
				for (int f = 0; f < frameCount; f++)
				{
					// Frames lie side by side in one row. With 4 frames, frame 2 starts at u 0.5
					// and each is 0.25 wide. A count of 0 gives an animation with no frames.
					frames[f] = new Rect(f / (float)frameCount, 0f, 1f / frameCount, 1f);
				}
				// index is the animation's place in its definition, which Picerate compares with
				// CurAnimIndex. loopCycles is -1 for "loop" and 0 otherwise.
				animations[i] = new UVAnimation
				{
					name = string.Join(" ", words, 1, last - 3),
					index = i,
					frames = frames,
					framerate = Float(words[last - 1]),
					loopCycles = words[last] == "loop" ? -1 : 0
				};
			}
			sprite.animations = animations;
		}));
	}

	private static float Float(string s)
	{
		// The invariant culture reads "0.5" the same under every system locale.
		return float.Parse(s, CultureInfo.InvariantCulture);
	}
}

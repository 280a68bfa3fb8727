using System;
using UnityEngine;
using World.Interfaces;

public class ProgressionTracker : MonoBehaviour, IWorldObject {
    /// <summary>
    /// Set in the first FixedUpdate after a world exists. Until then every static member throws
    /// NullReferenceException.
    /// </summary>
    private static ProgressionTracker instance = null;
    private string currentZoneName;
    private Core.Point currentRoomIndex;
    private int currentFloorIndex;
    private int previousFloorIndex;
    private string previousZoneName;

    public Profile Profile {
        get { return Services.ProfileManager.ActiveProfile; }
    }

    public static string CurrentZone {
        get { return instance.currentZoneName; }
    }

    public static Core.Point CurrentRoom {
        get { return instance.currentRoomIndex; }
    }

    /// <summary>
    /// The order matters: CheckNextRecommendedRoom recommends the first unopened entry.
    /// </summary>
    private static RoomVariable<bool>[] moneyChests = new RoomVariable<bool>[] {
        new RoomVariable<bool>("CASTLE", 0, 6, 6, true),
        new RoomVariable<bool>("CASTLE", 0, 6, 4, true),
        new RoomVariable<bool>("CASTLE", 0, 3, 4, true),
        new RoomVariable<bool>("CASTLE", 0, 0, 3, true),
        new RoomVariable<bool>("CASTLE", 0, 0, 0, true),
        new RoomVariable<bool>("CASTLE", 0, 3, 0, true),
        new RoomVariable<bool>("CASTLE", 0, 6, 0, true)
    };

    /// <summary>
    /// Twelve entries, the same count PaperPieces must reach for its achievement.
    /// </summary>
    private static RoomVariable<bool>[] paperChests = new RoomVariable<bool>[] {
        new RoomVariable<bool>("CASTLE", 0, 0, 6, true),
        new RoomVariable<bool>("CASTLE", 0, 1, 2, true),
        new RoomVariable<bool>("CASTLE", 0, 5, 1, true),
        new RoomVariable<bool>("CASTLE", 1, 6, 6, true),
        new RoomVariable<bool>("CASTLE", 1, 1, 4, true),
        new RoomVariable<bool>("CASTLE", 1, 5, 4, true),
        new RoomVariable<bool>("HIDDENEAST", 0, 2, 4, true),
        new RoomVariable<bool>("HIDDENWEST", 0, 4, 5, true),
        new RoomVariable<bool>("HIDDENSWAMP", 0, 6, 4, true),
        new RoomVariable<bool>("FIRE", 0, 3, 5, true),
        new RoomVariable<bool>("PORTAL", 1, 3, 5, true),
        new RoomVariable<bool>("ICE", 1, 3, 6, true)
    };

    private static RoomVariable<bool>[] cardsChests = new RoomVariable<bool>[] {
        new RoomVariable<bool>("CASTLE", 0, 2, 4, true),
        new RoomVariable<bool>("CASTLE", 0, 6, 2, true),
        new RoomVariable<bool>("CASTLE", 0, 0, 4, true),
        new RoomVariable<bool>("CASTLE", 0, 1, 3, true),
        new RoomVariable<bool>("CASTLE", 0, 6, 1, true),
        new RoomVariable<bool>("CASTLE", 0, 6, 5, true),
        new RoomVariable<bool>("CASTLE", 1, 4, 1, true),
        new RoomVariable<bool>("CASTLE", 1, 6, 2, true),
        new RoomVariable<bool>("CASTLE", 1, 0, 3, true),
        new RoomVariable<bool>("HIDDENEAST", 0, 3, 4, true),
        new RoomVariable<bool>("HIDDENEAST", 0, 6, 3, true),
        new RoomVariable<bool>("HIDDENEAST", 0, 4, 2, true),
        new RoomVariable<bool>("HIDDENEAST", 0, 1, 3, true),
        new RoomVariable<bool>("HIDDENWEST", 0, 1, 4, true),
        new RoomVariable<bool>("HIDDENWEST", 0, 1, 3, true),
        new RoomVariable<bool>("HIDDENWEST", 0, 5, 4, true),
        new RoomVariable<bool>("HIDDENWEST", 0, 3, 4, true),
        new RoomVariable<bool>("HIDDENSWAMP", 0, 4, 4, true),
        new RoomVariable<bool>("HIDDENSWAMP", 0, 0, 2, true),
        new RoomVariable<bool>("HIDDENSWAMP", 0, 4, 2, true),
        new RoomVariable<bool>("HIDDENSWAMP", 0, 2, 3, true),
        new RoomVariable<bool>("MASTER", 0, 3, 2, true),
        new RoomVariable<bool>("MASTER", 0, 4, 4, true),
        new RoomVariable<bool>("MASTER", 0, 3, 3, true),
        new RoomVariable<bool>("MASTER", 1, 2, 2, true),
        new RoomVariable<bool>("TUTORIAL", 0, 2, 4, true)
    };

    /// <summary>
    /// Changes only the zone name; the floor and room index keep their old values.
    /// </summary>
    public static void ForceSetCurrentZone(string zoneName) {
        instance.currentZoneName = zoneName;
    }

    public void Start() { }

    /// <summary>
    /// Registration waits until Services.World is non-null and happens only once. A second tracker
    /// never registers while the first remains.
    /// </summary>
    public void FixedUpdate() {
        if (ProgressionTracker.instance == null && Services.World != null) {
            ProgressionTracker.instance = this;

            Services.World.AddObject(this);

            previousZoneName = Services.World.ActiveZone.Name;
            currentZoneName = previousZoneName;

            currentRoomIndex = Services.World.ActiveRoomID.Data.Index;

            previousFloorIndex = Services.World.ActiveFloor.Index;
            currentFloorIndex = previousFloorIndex;

            CheckNextRecommendedRoom();
        }
    }

    /// <summary>
    /// Records the room being left as previous and the linked destination as current; Warp uses the
    /// linked door as well. Other types return before any flag check. Tutorial completion needs a
    /// move from floor 0 to floor 1 inside TUTORIAL after it was entered. The return flags need the
    /// matching tool bought and an arrival in MAINPATH.
    /// </summary>
    private void CheckProgression(ITransportationObject triggeredObject) {
        switch (triggeredObject.TransportationType) {
            case World.TransportationObjectType.AreaTransition:
                previousZoneName = triggeredObject.RoomID.Data.Floor.Zone.Name;
                previousFloorIndex = triggeredObject.RoomID.Data.Floor.Index;
                currentRoomIndex = triggeredObject.Door.LinkedDoor.RoomID.Data.Index;
                currentZoneName = triggeredObject.Door.LinkedDoor.RoomID.Data.Floor.Zone.Name;
                currentFloorIndex = triggeredObject.Door.LinkedDoor.RoomID.Data.Floor.Index;
                break;
            case World.TransportationObjectType.Door:
                previousZoneName = triggeredObject.RoomID.Data.Floor.Zone.Name;
                previousFloorIndex = triggeredObject.RoomID.Data.Floor.Index;
                currentRoomIndex = triggeredObject.Door.LinkedDoor.RoomID.Data.Index;
                currentZoneName = triggeredObject.Door.LinkedDoor.RoomID.Data.Floor.Zone.Name;
                currentFloorIndex = triggeredObject.Door.LinkedDoor.RoomID.Data.Floor.Index;
                break;
            case World.TransportationObjectType.EdgeScroll:
                previousZoneName = triggeredObject.RoomID.Data.Floor.Zone.Name;
                previousFloorIndex = triggeredObject.RoomID.Data.Floor.Index;
                currentRoomIndex = triggeredObject.EdgeScroll.LinkedObject.RoomID.Data.Index;
                currentZoneName = triggeredObject.EdgeScroll.LinkedObject.RoomID.Data.Floor.Zone.Name;
                currentFloorIndex = triggeredObject.EdgeScroll.LinkedObject.RoomID.Data.Floor.Index;
                break;
            case World.TransportationObjectType.Stair:
                previousZoneName = triggeredObject.RoomID.Data.Floor.Zone.Name;
                previousFloorIndex = triggeredObject.RoomID.Data.Floor.Index;
                currentRoomIndex = triggeredObject.Stair.LinkedStair.RoomID.Data.Index;
                currentZoneName = triggeredObject.Stair.LinkedStair.RoomID.Data.Floor.Zone.Name;
                currentFloorIndex = triggeredObject.Stair.LinkedStair.RoomID.Data.Floor.Index;
                break;
            case World.TransportationObjectType.Warp:
                previousZoneName = triggeredObject.RoomID.Data.Floor.Zone.Name;
                previousFloorIndex = triggeredObject.RoomID.Data.Floor.Index;
                currentRoomIndex = triggeredObject.Door.LinkedDoor.RoomID.Data.Index;
                currentZoneName = triggeredObject.Door.LinkedDoor.RoomID.Data.Floor.Zone.Name;
                currentFloorIndex = triggeredObject.Door.LinkedDoor.RoomID.Data.Floor.Index;
                break;

            default: return;
        }

        // Check for entering tutorial
        if (!this.Profile.EnteredTutorial.Value && currentZoneName == "TUTORIAL")
            this.Profile.EnteredTutorial = new Profile.Progress(true);

        // Check for completing tutorial
        if (this.Profile.EnteredTutorial.Value)
            if (!this.Profile.CompletedTutorial.Value && previousZoneName == "TUTORIAL" && currentZoneName == "TUTORIAL" && previousFloorIndex == 0 && currentFloorIndex == 1)
                this.Profile.CompletedTutorial = new Profile.Progress(true);
        
        // Check for entering castle
        if (!this.Profile.EnteredCastle.Value && currentZoneName == "CASTLE")
            this.Profile.EnteredCastle = new Profile.Progress(true);
        
        // Check for returning from fire temple
        if (this.Profile.FireSwordBought.Value)
            if (!this.Profile.ReturnedFromFireTemple.Value && currentZoneName == "MAINPATH")
                this.Profile.ReturnedFromFireTemple = new Profile.Progress(true);
        
        // Check for returning from portal temple
        if (this.Profile.PortalWandBought.Value)
            if (!this.Profile.ReturnedFromPortalTemple.Value && currentZoneName == "MAINPATH")
                this.Profile.ReturnedFromPortalTemple = new Profile.Progress(true);
        
        // Check for returning from ice temple
        if (this.Profile.IceWandBought.Value)
            if (!this.Profile.ReturnedFromIceTemple.Value && currentZoneName == "MAINPATH")
                this.Profile.ReturnedFromIceTemple = new Profile.Progress(true);
    }

    public static void CheckForNextRecommendedRoom() {
        instance.CheckNextRecommendedRoom();
    }

    /// <summary>
    /// Recommends a chest only in CASTLE while gold cannot buy any unbought tool. The first
    /// unopened entry in moneyChests wins. Otherwise, or when all are open, the destination is set
    /// to the "NULL" sentinel at minus one.
    /// </summary>
    private void CheckNextRecommendedRoom() {
        if (this.currentZoneName == "CASTLE" && !this.Profile.MoneyForAnotherWeapon) {
            for (int i = 0; i < moneyChests.Length; ++i) {
                if (!this.Profile.IsChestOpen(moneyChests[i])) {
                    Services.HUD.Map.RecommendedDestination = moneyChests[i];
                    return;
                }
            }
        }

        Services.HUD.Map.RecommendedDestination = new RoomVariable<bool>("NULL", -1, -1, -1, false);
    }

    /// <summary>
    /// EASTERN, WESTERN and SWAMP are counted together with their hidden zones across all floors;
    /// other zones count only the current floor. For example, CASTLE floor 0 gives a maximum of 3,
    /// and EASTERN gives 1.
    /// </summary>
    public static void CountNumPapersInCurrentZone(out int maxNum, out int taken) {
        maxNum = 0;
        taken = 0;
        
        if (instance.currentZoneName == "EASTERN" || instance.currentZoneName == "HIDDENEAST") {
            for (int i = 0; i < paperChests.Length; ++i) {
                if (paperChests[i].ZoneID == "EASTERN" || paperChests[i].ZoneID == "HIDDENEAST") {
                    ++maxNum;
                    if (instance.Profile.IsChestOpen(paperChests[i]))
                        ++taken;
                }
            }
        }
        else if (instance.currentZoneName == "WESTERN" || instance.currentZoneName == "HIDDENWEST") {
            for (int i = 0; i < paperChests.Length; ++i) {
                if (paperChests[i].ZoneID == "WESTERN" || paperChests[i].ZoneID == "HIDDENWEST") {
                    ++maxNum;
                    if (instance.Profile.IsChestOpen(paperChests[i]))
                        ++taken;
                }
            }
        }
        else if (instance.currentZoneName == "SWAMP" || instance.currentZoneName == "HIDDENSWAMP") {
            for (int i = 0; i < paperChests.Length; ++i) {
                if (paperChests[i].ZoneID == "SWAMP" || paperChests[i].ZoneID == "HIDDENSWAMP") {
                    ++maxNum;
                    if (instance.Profile.IsChestOpen(paperChests[i]))
                        ++taken;
                }
            }
        }
        else {
            for (int i = 0; i < paperChests.Length; ++i) {
                if (paperChests[i].ZoneID == instance.currentZoneName && paperChests[i].FloorIndex == instance.currentFloorIndex) {
                    ++maxNum;
                    if (instance.Profile.IsChestOpen(paperChests[i]))
                        ++taken;
                }
            }
        }
    }

    /// <summary>
    /// Grouped the same way as papers. For example, CASTLE floor 0 gives 6, floor 1 gives 3, and
    /// HIDDENEAST gives 4.
    /// </summary>
    public static void CountNumCardsInCurrentZone(out int maxNum, out int taken) {
        maxNum = 0;
        taken = 0;

        if (instance.currentZoneName == "EASTERN" || instance.currentZoneName == "HIDDENEAST") {
            for (int i = 0; i < cardsChests.Length; ++i) {
                if (cardsChests[i].ZoneID == "EASTERN" || cardsChests[i].ZoneID == "HIDDENEAST") {
                    ++maxNum;
                    if (instance.Profile.IsChestOpen(cardsChests[i]))
                        ++taken;
                }
            }
        }
        else if (instance.currentZoneName == "WESTERN" || instance.currentZoneName == "HIDDENWEST") {
            for (int i = 0; i < cardsChests.Length; ++i) {
                if (cardsChests[i].ZoneID == "WESTERN" || cardsChests[i].ZoneID == "HIDDENWEST") {
                    ++maxNum;
                    if (instance.Profile.IsChestOpen(cardsChests[i]))
                        ++taken;
                }
            }
        }
        else if (instance.currentZoneName == "SWAMP" || instance.currentZoneName == "HIDDENSWAMP") {
            for (int i = 0; i < cardsChests.Length; ++i) {
                if (cardsChests[i].ZoneID == "SWAMP" || cardsChests[i].ZoneID == "HIDDENSWAMP") {
                    ++maxNum;
                    if (instance.Profile.IsChestOpen(cardsChests[i]))
                        ++taken;
                }
            }
        }
        else {
            for (int i = 0; i < cardsChests.Length; ++i) {
                if (cardsChests[i].ZoneID == instance.currentZoneName && cardsChests[i].FloorIndex == instance.currentFloorIndex) {
                    ++maxNum;
                    if (instance.Profile.IsChestOpen(cardsChests[i]))
                        ++taken;
                }
            }
        }
    }

    //
    //
    // IWorldObject interface implementation
    //
    //----------------------------------------------------------

    public void PreRoomTransitionBegin(ITransportationObject triggeredObject, bool restartingRoom) { }

    public void PreRoomTransitionTick(float f) { }

    public void PreRoomTransitionEnd() { }

    /// <summary>
    /// Progress is updated before the recommendation, so the new zone is already current when it is
    /// chosen.
    /// </summary>
    public void RoomTransitionBegin(ITransportationObject triggeredObject) {
        CheckProgression(triggeredObject);
        CheckNextRecommendedRoom();
    }

    public void RoomTransitionTick(float f) { }

    public void RoomTransitionEnd() { }

    /// <summary>
    /// A restart is not a transition, so it neither sets progress flags nor changes the
    /// recommendation.
    /// </summary>
    public void ZoneTransitionBegin(ITransportationObject triggeredObject, bool restartingRoom) {
        if (restartingRoom == false) {
            CheckProgression(triggeredObject);
            CheckNextRecommendedRoom();
        }
    }

    public void ZoneTransitionFadeOutTick(float f) { }

    public void ZoneTransitionFadeOutEnd() { }

    public void ZoneTransitionFadeInBegin() { }

    public void ZoneTransitionFadeInTick(float f) { }

    public void ZoneTransitionEnd() { }
}

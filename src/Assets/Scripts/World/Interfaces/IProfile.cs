/*
 * Declares the contract for a save profile: the properties holding player and world progress, the
 * queries over that progress, and the CompileXML and Load pair that moves it to and from XML.
 * Profile implements it and supplies the Timer, Progress and ItemSetups types used here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
namespace World.Interfaces {
    public interface IProfile {
        int Number { get; }
        string File { get; }
        SaveVersion Version { get; }
        DateTime DateTime { get; set; }
        float SecondsPlayed { get; }
        /// <summary>
        /// Each entry holds a zone name and the seconds accumulated in it.
        /// </summary>
        List<Profile.Timer> Timers { get; }
        int PaperPieces { get; set; }
        int Gold { get; set; }
        int CurrentHealth { get; set; }
        Profile.ItemSetups FirstSetup { get; set; }
        RoomVariable<Core.Point> CurrentRoom { get; set; }
        bool LostFireSword { get; set; }
        bool LostPortalWand { get; set; }
        bool LostIceWand { get; set; }
        /// <summary>
        /// Each Progress pairs a flag with the play time at which it was recorded.
        /// </summary>
        Profile.Progress EnteredTutorial { get; set; }
        Profile.Progress CompletedTutorial { get; set; }
        Profile.Progress EnteredCastle { get; set; }
        Profile.Progress VisitedItan { get; set; }
        Profile.Progress UsedWarp { get; set; }
        Profile.Progress ClearedFireTemple { get; set; }
        Profile.Progress ClearedPortalTemple { get; set; }
        Profile.Progress ClearedIceTemple { get; set; }
        Profile.Progress ReturnedFromFireTemple { get; set; }
        Profile.Progress ReturnedFromPortalTemple { get; set; }
        Profile.Progress ReturnedFromIceTemple { get; set; }
        Profile.Progress DefeatedCastleBoss { get; set; }
        Profile.Progress GotArtifact { get; set; }
        Profile.Progress CompletedMaster { get; set; }
        Profile.Progress FireSwordBought { get; set; }
        Profile.Progress IceWandBought { get; set; }
        Profile.Progress PortalWandBought { get; set; }
        Profile.Progress FireSwordUnlocked { get; set; }
        Profile.Progress IceWandUnlocked { get; set; }
        Profile.Progress PortalWandUnlocked { get; set; }
        Profile.Progress WesternGateOpen { get; set; }
        Profile.Progress EasternGateOpen { get; set; }
        Profile.Progress SwampGateOpen { get; set; }
        /// <summary>
        /// In Profile this is read from the global profile, so it is shared across save slots, as
        /// OwnedCards is.
        /// </summary>
        bool UnlockedGallery { get; }
        bool IsCutsceneWatched(int index);
        void SetCutsceneWatched(int index, bool value);
        int NumMaps { get; set; }
        int JennysKilled { get; set; }
        List<RoomVariable<bool>> Chests { get; }
        List<RoomVariable<int>> TriggersUnlocked { get; }
        List<RoomVariable<bool>> RoomsEntered { get; }
        List<int> ActiveWarps { get; }
        List<int> OwnedCards { get; }
        bool AnyWeaponBought { get; }
        bool AllWeaponsBought { get; }
        bool AnyActiveWarp { get; }
        bool AnyChestOpen { get; }
        int NumWeapons { get; }
        bool MoneyForAnotherWeapon { get; }
        string LatestBoughtTool { get; }
        /// <summary>
        /// While this is true, Profile sends new chests, triggers, rooms, warps and timers to a
        /// buffer instead of its lists.
        /// </summary>
        bool IsSaving { get; }
        XmlDocument XML { get; }
        XmlDeclaration XMLDeclaration { get; }
        /// <summary>
        /// The returned enumerator must be run to its end before XML holds the complete document.
        /// </summary>
        IEnumerator CompileXML ();
        /// <summary>
        /// wasEncrypted matters only on the platform check that raises a too-low SecondsPlayed when
        /// the file was unencrypted.
        /// </summary>
        void Load(XmlDocument document, bool wasEncrypted = false);
        void SetTimer(string zone, float seconds);
        void AddTimer(string zone, float secondsToAdd);
        void ActivateWarp(int warpID);
        /// <summary>
        /// The coordinates identify one room cell; a cell already recorded is ignored.
        /// </summary>
        void OpenChest(string zone, int floor, int x, int y);
        void OpenChestInCurrentRoom();
        void UnlockTriggerInCurrentRoom(int triggerID);
        void UnlockTriggerInRoom(string zoneName, int floorIndex, int roomX, int roomY, int triggerID);
        void ExploreRoomPart(string zone, int floor, int x, int y);
        void ExploreRoom(World.RoomSetupData roomData);
        void ExploreFillRooms();
        void UnlockCard(int card);
        bool IsChestOpen(IRoom room);
        bool IsChestOpen(RoomVariable<bool> room);
        bool IsChestOpen(string zoneName, int floorIndex, Core.Point roomIndex);
        /// <summary>
        /// Returns true only for an exact room and trigger id pair.
        /// </summary>
        bool IsTriggerUnlocked(int triggerId, string zoneName, int floorIndex, int roomX, int roomY);
        bool IsTriggerUnlocked(int triggerGroup, IRoomID roomID);
        bool IsWarpActive(int warpID);
        bool IsRoomExplored(string zone, int floor, int x, int y);
        List<ITriggerUnlocked> CreateListOfUnlockedTriggers();
    }
}

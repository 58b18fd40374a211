// Stand-in for Lethal Company's own classes that the plugin touches: the player, held scrap,
// the network and round managers, the selected level, the HUD's tips and interact triggers.
// Methods that Harmony patches are kept from inlining.
using System;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;

namespace GameNetcodeStuff
{
    public class PlayerControllerB : NetworkBehaviour
    {
        public ulong playerClientId;
        public string playerUsername = "Player";
        public GrabbableObject[] ItemSlots = new GrabbableObject[4];
        public int currentItemSlot;
        public bool inTerminalMenu;

        /// <summary>
        /// The body is empty in this stub, so nothing happens, whereas in the game the call kills
        /// the local player.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void KillPlayer(Vector3 bodyVelocity) { }
    }
}

public class GrabbableObject : NetworkBehaviour
{
    public int scrapValue;

    public void SetScrapValue(int setValueTo)
    {
        scrapValue = setValueTo;
    }
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance { get; private set; }
    public PlayerControllerB localPlayerController;

    private void Awake() => Instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() { }
}

public class SelectableLevel : ScriptableObject
{
    public int levelID;
}

public class RoundManager : NetworkBehaviour
{
    public static RoundManager Instance { get; private set; }
    public SelectableLevel currentLevel;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() => Instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadNewLevelWait(int randomSeed) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DespawnPropsAtEndOfRound(bool despawnAllItems = false) { }
}

public class HUDManager : MonoBehaviour
{
    public static HUDManager Instance { get; private set; }

    private void Awake() => Instance = this;

    /// <summary>
    /// The tip is printed to standard output instead of being shown on the HUD, and useSave and
    /// prefsKey are ignored.
    /// </summary>
    public void DisplayTip(string headerText, string bodyText, bool isWarning = false, bool useSave = false, string prefsKey = "LC_Tip1")
    {
        Console.WriteLine($"[HUD tip{(isWarning ? " (warning)" : "")}] {headerText}: {bodyText}");
    }
}

[Serializable]
public class InteractEvent : UnityEvent<PlayerControllerB> { }

public class InteractTrigger : MonoBehaviour
{
    public string hoverTip = "Interact";
    public Sprite hoverIcon;
    public Sprite disabledHoverIcon;
    public bool interactable = true;
    public bool oneHandedItemAllowed = true;
    public bool twoHandedItemAllowed;
    public bool holdInteraction;
    public float timeToHold = 0.5f;
    public bool touchTrigger;
    public bool triggerOnce;
    public InteractEvent onInteract = new InteractEvent();
}

/*
 * Loads textures from Addressables on demand and keeps each one in a static cache, keyed by a
 * group name plus a numeric suffix, so later requests for the same slot reuse the loaded asset.
 * GetTextureLazy loads one slot at a time and GetTexture loads a whole group at once. Both use the
 * shared graphicGroups list and report results through callbacks instead of return values. The
 * loadCount counter goes up when a load starts and down when its callback fires, and the loading
 * property reads it. The many named Get methods only fix the key prefix and the group size for
 * each kind of character part or icon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UI.OnScreenMenu;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Mivoza;

public class GraphicsCache : MonoBehaviour
{

    /// <summary>
    /// Group sizes. A size of N means the keys are prefix0 through prefix(N-1); for example,
    /// HairCount 17 gives "HairFront0" to "HairFront16". GetTextureLazy also uses the size as the
    /// exclusive upper bound for id.
    /// </summary>
    public const int BeakCount = 16;
    public const int ExpressionEyesCount = 9;
    public const int HairCount = 17;
    public const int EyesCount = 12;
    public const int PupilsCount = 2;
    public const int TorsoCount = 2;
    public const int WingCount = 2;
    public const int TattoosCount = 27;
    public const int HatCount = 38;
    public const int CostumeCount = 36;
    public const int ShoeCount = 13;
    public const int SpecialItemCount = 19;
    public const int MaterialItemCount = 6;
    public const int BlockedObjectiveCount = 10;
    public const int OverworldTalkIconCount = 4;

    /// <summary>
    /// Static and shared by every caller, so cached textures stay loaded as long as this class is
    /// loaded. Groups are matched by addressableName alone, so the first caller decides a group's
    /// array size.
    /// </summary>
    static List<GraphicGroup> graphicGroups = new List<GraphicGroup>();

    /// <summary>
    /// One cache entry. textures[i] holds the asset loaded from addressableName + i and stays null
    /// until that load's Completed handler stores it.
    /// </summary>
    public class GraphicGroup
    {
        public string addressableName;
        public Texture2D[] textures;
    }

    /// <summary>
    /// Counts loads started here whose callbacks have not yet run. GetTexture counts a whole group
    /// load as one, and GetTextureNotInGroup counts each call.
    /// </summary>
    public static int loadCount = 0;

    /// <summary>
    /// True while any counted load is still pending.
    /// </summary>
    public static bool loading
    {
        get
        {
            return loadCount > 0;
        }
    }

    /// <summary>
    /// Eager variant that loads every slot of the group the first time the name is seen, then hands
    /// slot id to onComplete once it is filled. It does not check id against groupSize.
    /// </summary>
    public static void GetTexture(string addressableName, int id, int groupSize, Action<Texture2D> onComplete)
    {

        // Decided before the group is added, so only the call that creates the group adjusts
        // loadCount.
        var needsToLoad = graphicGroups.All(x => x.addressableName != addressableName);

        if (needsToLoad)
        {
            // Incremented once for the whole group, not once per slot.
            loadCount++;
            GraphicGroup graphicGroup = new GraphicGroup();
            graphicGroup.addressableName = addressableName;
            graphicGroup.textures = new Texture2D[groupSize];
            for (int i = 0; i < groupSize; i++)
            {
                // Each handler needs its own copy of the loop index. Otherwise every lambda would
                // share i and write into textures[groupSize].
                var index = i;
                Addressables.LoadAssetAsync<Texture2D>(addressableName + i).Completed += (handle) =>
                {
                    graphicGroup.textures[index] = handle.Result;
                };
            }
            // The group is added right away, before any slot has loaded, so a second request with
            // the same name skips loading and just waits on its slot.
            graphicGroups.Add(graphicGroup);
        }

        // If GetTextureLazy made this group first, no bulk load runs here, and textures[id] is
        // filled only when some lazy request for that id loads it.
        var selectedGroup = graphicGroups.Find(x => x.addressableName == addressableName);

        // The predicate checks the specific slot rather than the whole group, so the callback can
        // fire while other slots are still loading.
        Co.WaitUntil(() => selectedGroup.textures[id] != null).Then(() =>
        {
            // Only the call that started the load decrements, which mirrors the increment above.
            if (needsToLoad)
                loadCount--;
            onComplete(selectedGroup.textures[id]);
        });
    }

    /// <summary>
    /// Loads only the requested slot and caches it. An id at or above groupSize logs an error and
    /// returns without calling onComplete. In the editor outside play mode it also returns
    /// silently, with no callback.
    /// </summary>
    public static void GetTextureLazy(string addressableName, int id, int groupSize, Action<Texture2D> onComplete)
    {

        // Only the upper bound is checked; a negative id is not caught here.
        if (id >= groupSize)
        {
            Debug.LogError("Trying to get " + addressableName + " " + id + ", but according to the constant in GraphicsCache there are only " + groupSize + " " + addressableName + "s");
            return;
        }

        // Skips Addressables loading when the editor is not in play mode.
        if (Application.isEditor && !Application.isPlaying)
        {
            return;
        }

        //lazy initialization
        if (graphicGroups.All(x => x.addressableName != addressableName))
        {
            // The array starts empty and sized by groupSize. The slot filled later depends on id
            // alone.
            GraphicGroup graphicGroup = new GraphicGroup();
            graphicGroup.addressableName = addressableName;
            graphicGroup.textures = new Texture2D[groupSize];
            graphicGroups.Add(graphicGroup);
        }

        var selectedGroup = graphicGroups.Find(x => x.addressableName == addressableName);

        // Two requests for the same unloaded id that arrive before the first load finishes both
        // see null. Each one then starts its own load and its own increment and decrement.
        var needsToLoad = selectedGroup.textures[id] == null;

        if (needsToLoad)
        {
            // Example: GetHairFront(3) requests the key "HairFront3" and stores the result in slot
            // 3 of the 17-slot HairFront group.
            loadCount++;
            Addressables.LoadAssetAsync<Texture2D>(addressableName + id).Completed += (handle) =>
            {
                selectedGroup.textures[id] = handle.Result;
            };
        }

        // When the slot is already cached, needsToLoad is false, so loadCount is left alone and
        // onComplete gets the cached texture.
        Co.WaitUntil(() => selectedGroup.textures[id] != null).Then(() =>
        {
            if (needsToLoad)
                loadCount--;
            onComplete(selectedGroup.textures[id]);
        });
    }

    /// <summary>
    /// Loads a single key that has no numeric suffix and caches nothing, so each call starts a
    /// fresh load.
    /// </summary>
    public static void GetTextureNotInGroup(string addressableName, Action<Texture2D> onComplete)
    {
        loadCount++;
        Texture2D tempTexture = null;
        Addressables.LoadAssetAsync<Texture2D>(addressableName).Completed += (handle) =>
        {
            tempTexture = handle.Result;
        };
        Co.WaitUntil(() => tempTexture != null).Then(() =>
        {
            loadCount--;
            onComplete(tempTexture);
        });
    }

    /// <summary>
    /// Returns the HairFront slot 0 asset and shares its cache slot with GetHairFront(0).
    /// </summary>
    public static void GetClearTexture(Action<Texture2D> onComplete)
    {
        GetHairFront(0, onComplete);
    }

    /// <summary>
    /// Loads addressableName + id as a RenderTexture. It bypasses both the group cache and
    /// loadCount, and it waits on the handle's IsDone rather than on a non-null result.
    /// </summary>
    public static void GetRenderTexture(string addressableName, int id, Action<RenderTexture> onComplete)
    {
        var assetRequest = Addressables.LoadAssetAsync<RenderTexture>(addressableName + id);

        Co.WaitUntil(() => assetRequest.IsDone).Then(() =>
        {
            onComplete(assetRequest.Result);
        });
    }

    /// <summary>
    /// The hair wrappers use four key prefixes, one per view, all sized by HairCount.
    /// </summary>
    public static void GetHairFront(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("HairFront", id, HairCount, onComplete);
    }

    public static void GetHairBack(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("HairBack", id, HairCount, onComplete);
    }
    public static void GetHairForward(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("HairForward", id, HairCount, onComplete);
    }
    public static void GetHairBackward(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("HairBackward", id, HairCount, onComplete);
    }

    /// <summary>
    /// Eyes and EyesForward share EyesCount, so both groups have 12 slots.
    /// </summary>
    public static void GetEye(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("Eyes", id, EyesCount, onComplete);
    }
    public static void GetEyeForwards(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("EyesForward", id, EyesCount, onComplete);
    }
    public static void GetPupil(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("Pupils", id, PupilsCount, onComplete);
    }
    public static void GetBeak(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("Beak", id, BeakCount, onComplete);
    }

    /// <summary>
    /// Torso and wing views come in front, back, forward and backward-side variants. Each prefix is
    /// its own cache group of TorsoCount or WingCount slots.
    /// </summary>
    public static void GetTorsoFront(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("Torso", id, TorsoCount, onComplete);
    }
    public static void GetWingFront(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("Wing", id, WingCount, onComplete);
    }
    public static void GetTorsoBack(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("TorsoBack", id, TorsoCount, onComplete);
    }
    public static void GetWingBack(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("WingBack", id, WingCount, onComplete);
    }
    public static void GetTorsoForward(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("TorsoForward", id, TorsoCount, onComplete);
    }
    public static void GetWingForwardLeft(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("WingForwardLeft", id, WingCount, onComplete);
    }
    public static void GetWingForwardRight(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("WingForwardRight", id, WingCount, onComplete);
    }
    public static void GetWingBackwardLeft(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("WingBackwardLeft", id, WingCount, onComplete);
    }
    public static void GetWingBackwardRight(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("WingBackwardRight", id, WingCount, onComplete);
    }

    /// <summary>
    /// Body, wing and head tattoo layers each have four view prefixes, and all twelve groups share
    /// TattoosCount.
    /// </summary>
    public static void GetTattooFront(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("Tattoo", id, TattoosCount, onComplete);
    }
    public static void GetTattooBack(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("TattooBack", id, TattoosCount, onComplete);
    }
    public static void GetTattooForward(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("TattooForward", id, TattoosCount, onComplete);
    }
    public static void GetTattooBackward(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("TattooBackward", id, TattoosCount, onComplete);
    }

    public static void GetTattooWingFront(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("TattooWing", id, TattoosCount, onComplete);
    }
    public static void GetTattooWingBack(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("TattooWingBack", id, TattoosCount, onComplete);
    }
    public static void GetTattooWingForward(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("TattooWingForward", id, TattoosCount, onComplete);
    }
    public static void GetTattooWingBackward(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("TattooWingBackward", id, TattoosCount, onComplete);
    }

    public static void GetTattooHeadFront(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("TattooHead", id, TattoosCount, onComplete);
    }
    public static void GetTattooHeadBack(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("TattooHeadBack", id, TattoosCount, onComplete);
    }
    public static void GetTattooHeadForward(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("TattooHeadForward", id, TattoosCount, onComplete);
    }
    public static void GetTattooHeadBackward(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("TattooHeadBackward", id, TattoosCount, onComplete);
    }


    /// <summary>
    /// Each hat view has a matching Mask prefix loaded as a separate group, so a view and its mask
    /// are cached and loaded independently.
    /// </summary>
    public static void GetHatFront(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("HatFront", id, HatCount, onComplete);
    }
    public static void GetHatBack(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("HatBack", id, HatCount, onComplete);
    }
    public static void GetHatForward(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("HatForward", id, HatCount, onComplete);
    }
    public static void GetHatBackward(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("HatBackward", id, HatCount, onComplete);
    }
    public static void GetHatFrontMask(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("HatFrontMask", id, HatCount, onComplete);
    }
    public static void GetHatBackMask(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("HatBackMask", id, HatCount, onComplete);
    }
    public static void GetHatForwardMask(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("HatForwardMask", id, HatCount, onComplete);
    }
    public static void GetHatBackwardMask(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("HatBackwardMask", id, HatCount, onComplete);
    }

    /// <summary>
    /// Costume body and wing layers, followed by their mask prefixes, all sized by CostumeCount.
    /// </summary>
    public static void GetCostumeBodyFront(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("CostumeBodyFront", id, CostumeCount, onComplete);
    }
    public static void GetCostumeBodyBack(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("CostumeBodyBack", id, CostumeCount, onComplete);
    }
    public static void GetCostumeBodyForward(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("CostumeBodyForward", id, CostumeCount, onComplete);
    }
    public static void GetCostumeBodyBackward(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("CostumeBodyBackward", id, CostumeCount, onComplete);
    }
    public static void GetCostumeWingFront(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("CostumeWingFront", id, CostumeCount, onComplete);
    }
    public static void GetCostumeWingBack(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("CostumeWingBack", id, CostumeCount, onComplete);
    }
    public static void GetCostumeWingForward(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("CostumeWingForward", id, CostumeCount, onComplete);
    }
    public static void GetCostumeWingBackward(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("CostumeWingBackward", id, CostumeCount, onComplete);
    }

    public static void GetCostumeBodyFrontMask(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("CostumeBodyFrontMask", id, CostumeCount, onComplete);
    }
    public static void GetCostumeBodyBackMask(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("CostumeBodyBackMask", id, CostumeCount, onComplete);
    }
    public static void GetCostumeBodyForwardMask(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("CostumeBodyForwardMask", id, CostumeCount, onComplete);
    }
    public static void GetCostumeBodyBackwardMask(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("CostumeBodyBackwardMask", id, CostumeCount, onComplete);
    }
    public static void GetCostumeWingFrontMask(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("CostumeWingFrontMask", id, CostumeCount, onComplete);
    }
    public static void GetCostumeWingBackMask(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("CostumeWingBackMask", id, CostumeCount, onComplete);
    }
    public static void GetCostumeWingForwardMask(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("CostumeWingForwardMask", id, CostumeCount, onComplete);
    }
    public static void GetCostumeWingBackwardMask(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("CostumeWingBackwardMask", id, CostumeCount, onComplete);
    }

    /// <summary>
    /// Front and back shoe layers for each view, plus forward, backward and extended variants and
    /// their masks, all sized by ShoeCount.
    /// </summary>
    public static void GetFrontShoeFront(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("FrontShoeFront", id, ShoeCount, onComplete);
    }
    public static void GetBackShoeFront(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("BackShoeFront", id, ShoeCount, onComplete);
    }
    public static void GetFrontShoeFrontMask(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("FrontShoeFrontMask", id, ShoeCount, onComplete);
    }
    public static void GetBackShoeFrontMask(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("BackShoeFrontMask", id, ShoeCount, onComplete);
    }
    public static void GetFrontShoeBack(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("FrontShoeBack", id, ShoeCount, onComplete);
    }
    public static void GetBackShoeBack(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("BackShoeBack", id, ShoeCount, onComplete);
    }
    public static void GetFrontShoeBackMask(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("FrontShoeBackMask", id, ShoeCount, onComplete);
    }
    public static void GetBackShoeBackMask(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("BackShoeBackMask", id, ShoeCount, onComplete);
    }
    public static void GetShoeForward(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("ShoeForward", id, ShoeCount, onComplete);
    }
    public static void GetShoeForwardMask(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("ShoeForwardMask", id, ShoeCount, onComplete);
    }
    public static void GetShoeBackward(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("ShoeBackward", id, ShoeCount, onComplete);
    }
    public static void GetShoeBackwardMask(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("ShoeBackwardMask", id, ShoeCount, onComplete);
    }
    public static void GetShoeBackwardExtended(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("ShoeBackwardExtended", id, ShoeCount, onComplete);
    }
    public static void GetShoeBackwardExtendedMask(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("ShoeBackwardExtendedMask", id, ShoeCount, onComplete);
    }

    /// <summary>
    /// The enum member's name ("g" format) plus "MenuIcon" forms a one-slot group, so each button
    /// has its own group and always loads key suffix 0.
    /// </summary>
    public static void GetMenuButtonIcon(OnScreenMenuManager.MenuButton menuButton, Action<Texture2D> onComplete)
    {
        GetTextureLazy(menuButton.ToString("g") + "MenuIcon", 0, 1, onComplete);
    }

    /// <summary>
    /// The enum's integer value is the slot index in a fixed group of 7. A value of 7 or more logs
    /// the range error and no callback runs.
    /// </summary>
    public static void GetSkillIcon(Duck.Skill skill, Action<Texture2D> onComplete)
    {
        GetTextureLazy("SkillIcon", (int)skill, 7, onComplete);
    }

    public static void GetAltSkillIcon(Duck.Skill skill, Action<Texture2D> onComplete)
    {
        GetTextureLazy("SkillIconAlt", (int)skill, 7, onComplete);
    }

    /// <summary>
    /// Item and objective icons follow the same lazy path, sized by their count constants.
    /// </summary>
    public static void GetSpecialItemIcon(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("IconSpecial", id, SpecialItemCount, onComplete);
    }

    public static void GetBlockedObjectiveIcon(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("BlockedObjectiveIcon", id, BlockedObjectiveCount, onComplete);
    }

    public static void GetOverworldTalkIcon(int id, Action<Texture2D> onComplete)
    {
        GetTextureLazy("OverworldTalkIcon", id, OverworldTalkIconCount, onComplete);
    }

}

/*
 * Greys out minimap icons for chests, shrines and similar objects that the local player can no
 * longer use, by adding a Harmony postfix to the CheckActive method of the minimap library's
 * TrackedObject<T> for each listed interactable type. Setup resolves game and library types by
 * name through reflection, and the postfix then asks the object's PurchaseInteraction whether it
 * is interactable for the local player's Interactor. If the answer is Disabled, the postfix turns
 * the icon's Active flag off and recolors it. Per-object results, the local interactor and
 * per-type reflection lookups are all cached in static fields shared by every patched method.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;
using HarmonyLib;

namespace MinimapPerPlayer
{
    /// <summary>
    /// Holds only static state, because the postfix is static and shared by every closed
    /// TrackedObject&lt;T&gt; it is attached to.
    /// </summary>
    [BepInPlugin("eltalia.minimapperplayer", "MinimapPerPlayer", "1.0.0")]
    [BepInDependency("MiniMap", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.shareitemswithmorefun", BepInDependency.DependencyFlags.SoftDependency)]
    // Hanya memfilter tampilan MiniMapMod. Tidak melakukan perubahan sama sekali
    // pada state permainan, jadi tidak berisiko mempengaruhi mekanik apapun.
    public class MinimapPerPlayerPlugin : BaseUnityPlugin
    {
        internal static MinimapPerPlayerPlugin Instance;
        internal static ConfigEntry<bool> Active;

        // Cache per objek supaya tidak panggil reflection berulang.
        private class Entry { public float time; public bool usedByMe; }
        private static readonly Dictionary<int, Entry> cache = new Dictionary<int, Entry>();
        private const float CacheSeconds = 0.3f;
        private static float interactorTime = -10f;
        private static Type tPurchaseInteraction;
        private static Type tInteractor;
        private static MethodInfo miGetInteractability;
        private static MethodInfo miGetFirstLocalUser;
        private static PropertyInfo piCachedBody;
        private static FieldInfo fiCachedBody;
        private static Component cachedInteractor;

        // Cache reflection paling berat: GameObject dan Active di icon, supaya tidak
        // GetProperty berulang-ulang setiap ikon di-cek.
        private static readonly Dictionary<Type, PropertyInfo> goProps = new Dictionary<Type, PropertyInfo>();
        private static readonly Dictionary<Type, PropertyInfo> activeProps = new Dictionary<Type, PropertyInfo>();
        private static readonly Dictionary<Type, MethodInfo> updateColor = new Dictionary<Type, MethodInfo>();

        /// <summary>
        /// Binds the Active setting, which the postfix reads on every call so it can be switched
        /// off without unpatching.
        /// </summary>
        void Awake()
        {
            Instance = this;
            Active = Config.Bind("General", "Active", true,
                "Ikon minimap jadi abu-abu untuk pemain yang sudah memakai peti/shrine/terminal tersebut.");
        }

        void Start()
        {
            // Any exception from Setup is logged rather than thrown, so some types may stay
            // unpatched.
            try { Setup(); }
            catch (Exception e) { Logger.LogError("Gagal setup: " + e); }
        }

        private void Setup()
        {
            tPurchaseInteraction = FindType("RoR2.PurchaseInteraction");
            tInteractor          = FindType("RoR2.Interactor");
            Type tLocalUserManager = FindType("RoR2.LocalUserManager");
            Type tLocalUser        = FindType("RoR2.LocalUser");
            Type tTrackedObjectOpen = FindType("MiniMapLibrary.Scanner.TrackedObject`1");

            // The game types are required, while a missing minimap library only produces a
            // warning; either way nothing is patched.
            if (tPurchaseInteraction == null || tInteractor == null || tLocalUserManager == null || tLocalUser == null)
            {
                Logger.LogError("Tipe RoR2 tidak ditemukan.");
                return;
            }
            if (tTrackedObjectOpen == null)
            {
                Logger.LogWarning("MiniMapMod tidak ditemukan, mod ini tidak melakukan apa-apa.");
                return;
            }

            // Reflection untuk tahu apakah peti itu sudah dimatikan untuk pemain ini,
            // dan siapa pemain lokalnya (berdasarkan cachedBody, dengan fallback
            // field langsung kalau property-nya tidak ada di versi game ini).
            miGetInteractability = tPurchaseInteraction.GetMethod("GetInteractability", new Type[] { tInteractor });
            miGetFirstLocalUser  = tLocalUserManager.GetMethod("GetFirstLocalUser", BindingFlags.Public | BindingFlags.Static);
            piCachedBody         = tLocalUser.GetProperty("cachedBody", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            // The field is looked up only when the property is absent, so GetLocalInteractor reads
            // whichever of the two is non-null.
            if (piCachedBody == null) fiCachedBody = tLocalUser.GetField("cachedBody", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

            var harmony = new Harmony("eltalia.minimapperplayer");
            // CheckActivePostfix is static and non-public, matching these binding flags.
            var postfix = new HarmonyMethod(typeof(MinimapPerPlayerPlugin).GetMethod("CheckActivePostfix", BindingFlags.Static | BindingFlags.NonPublic));

            // Patch CheckActive pada TrackedObject<T> milik MiniMapLibrary, untuk
            // tiap jenis interaktor yang ikonnya punya pewarnaan "sudah terpakai".
            string[] kinds = new string[] {
                "RoR2.ChestBehavior",
                "RoR2.PurchaseInteraction",
                "RoR2.GenericInteraction",
                "RoR2.RouletteChestController",
                "RoR2.ShrineBloodBehavior",
                "RoR2.ShrineChanceBehavior",
                "RoR2.ShrineCombatBehavior",
                "RoR2.ShrineHealingBehavior",
                "RoR2.ShrineRestackBehavior",
                "RoR2.ShrineBossBehavior",
                "RoR2.ScrapperController",
                "RoR2.SummonMasterBehavior"
            };

            int patched = 0;
            foreach (string kind in kinds)
            {
                Type t = FindType(kind);
                if (t == null) continue;
                try
                {
                    // Closing the generic type can throw for a given kind, and the catch below
                    // skips that kind so the remaining kinds are still patched.
                    Type genericType = tTrackedObjectOpen.MakeGenericType(t);
                    MethodInfo checkActive = genericType.GetMethod("CheckActive", BindingFlags.Public | BindingFlags.Instance);
                    // Kinds whose TrackedObject has no public CheckActive are skipped and not
                    // counted in patched.
                    if (checkActive == null) continue;
                    harmony.Patch(checkActive, postfix: postfix);
                    patched++;
                }
                catch (Exception e) { Logger.LogWarning("Tidak bisa patch TrackedObject<" + kind + ">: " + e.Message); }
            }
            Logger.LogInfo("MinimapPerPlayer aktif (" + patched + " jenis ikon dipantau).");
        }

        /// <summary>
        /// Returns the first match across all loaded assemblies, and it swallows lookup exceptions
        /// so one faulty assembly does not stop the search.
        /// </summary>
        private static Type FindType(string fullName)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = null;
                try { t = asm.GetType(fullName, false); } catch { }
                if (t != null) return t;
            }
            return null;
        }

        private static Component GetLocalInteractor()
        {
            // The interactor is reused for 0.5 s only when it is non-null, so a missing body is
            // looked up again on every call. Because interactorTime starts at -10, the first call
            // always does the lookup.
            if (Time.unscaledTime - interactorTime < 0.5f && cachedInteractor != null) return cachedInteractor;
            interactorTime = Time.unscaledTime;
            // The cache is cleared before the lookup so that any early return or exception leaves
            // it null.
            cachedInteractor = null;
            try
            {
                object localUser = miGetFirstLocalUser.Invoke(null, null);
                if (localUser == null) return null;
                object body = piCachedBody != null ? piCachedBody.GetValue(localUser, null) :
                              fiCachedBody != null ? fiCachedBody.GetValue(localUser) : null;
                Component comp = body as Component;
                if (comp == null) return null;
                cachedInteractor = comp.GetComponent(tInteractor);
            }
            catch { cachedInteractor = null; }
            return cachedInteractor;
        }

        /// <summary>
        /// Checks whether the object is used up for the local player, caching the answer per
        /// instance ID for CacheSeconds. For example, a check at 10.0 s is reused at 10.2 s but
        /// recomputed at 10.35 s.
        /// </summary>
        private static bool UsedByLocalPlayer(GameObject go)
        {
            int id = go.GetInstanceID();
            Entry e;
            float now = Time.unscaledTime;
            if (cache.TryGetValue(id, out e) && now - e.time < CacheSeconds) return e.usedByMe;
            // A stale entry is reused in place, so each object keeps one dictionary slot.
            if (e == null) { e = new Entry(); cache[id] = e; }
            // The timestamp and the false default are set before the early returns, so a missing
            // interactor or PurchaseInteraction is also cached as not used for 0.3 s.
            e.time = now;
            e.usedByMe = false;

            Component interactor = GetLocalInteractor();
            if (interactor == null) return false;

            Component purchase = go.GetComponent(tPurchaseInteraction);
            if (purchase == null) return false;
            try
            {
                // Interactability is evaluated for this specific interactor, which makes the
                // result per player even when the object stays active for others.
                object result = miGetInteractability.Invoke(purchase, new object[] { interactor });
                // Interactability "Disabled" berarti objek ini sudah tidak bisa dipakai oleh pemain ini.
                e.usedByMe = result != null && result.ToString() == "Disabled";
            }
            catch { e.usedByMe = false; }
            return e.usedByMe;
        }

        // Postfix di CheckActive pada TrackedObject<T>. Pekerjaan berat (GameObject,
        // Active, UpdateColor) sudah di-cache per tipe, bukan per call.
        static void CheckActivePostfix(object __instance)
        {
            try
            {
                // Nothing happens when the setting is off, so CheckActive's own result is left
                // untouched.
                if (!Active.Value || __instance == null) return;
                Type t = __instance.GetType();
                PropertyInfo activeProp;
                // All three lookups are cached together the first time a type is seen, even when
                // they are null. This is why goProps and updateColor can be indexed directly
                // further down.
                if (!activeProps.TryGetValue(t, out activeProp))
                {
                    activeProp = t.GetProperty("Active", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    activeProps[t] = activeProp;
                    goProps[t] = t.GetProperty("gameObject", BindingFlags.Public | BindingFlags.Instance);
                    updateColor[t] = t.GetMethod("UpdateColor", BindingFlags.NonPublic | BindingFlags.Instance);
                }
                // Types without an Active property are left alone on every later call too.
                if (activeProp == null) return;

                // Jalur cepat: ikon tidak aktif, tidak perlu periksa siapa pemakainya.
                if (!(bool)activeProp.GetValue(__instance, null)) return;

                PropertyInfo goProp = goProps[t];
                GameObject go = goProp != null ? (goProp.GetValue(__instance, null) as GameObject) : null;
                if (go == null) return;

                // Icons are only ever turned off here and never turned back on.
                if (!UsedByLocalPlayer(go)) return;

                // The icon's Active flag is cleared after CheckActive has run, and UpdateColor is
                // then called so the greyed-out color appears immediately.
                activeProp.SetValue(__instance, false, null);
                MethodInfo update = updateColor[t];
                if (update != null) update.Invoke(__instance, null);
            }
            catch { }
        }
    }
}

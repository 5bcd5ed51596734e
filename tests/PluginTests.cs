/*
 * Checks the plug-in from outside against the stub game. The static constructor starts it once,
 * with the local user registered and its console output captured. Each test builds a chest
 * carrying a PurchaseInteraction, records uses by one of two players, refreshes the icon through
 * CheckActive and reads the colour that results.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using MiniMapLibrary.Scanner;
using MinimapPerPlayer;
using RoR2;
using UnityEngine;
using Xunit;

namespace MinimapPerPlayer.Tests
{
    // The plug-in's state and patch last for the whole process: it is started once, as the host
    // starts it, and the tests stay in this one class so that they do not run in parallel.
    public class PluginTests
    {
        private static readonly string log;
        private static readonly Interactor me = Player();
        private static readonly Interactor other = Player();
        /// <summary>
        /// The local user's body is the CharacterBody on me's GameObject, so me is the local player
        /// and other is a second player.
        /// </summary>
        private static readonly LocalUser user = new LocalUser { cachedBody = (CharacterBody)me.GetComponent(typeof(CharacterBody)) };

        static PluginTests()
        {
            // The game and add-on assemblies are loaded before the plug-in, as the host loads them.
            Assembly.Load("RoR2");
            Assembly.Load("MiniMapLibrary");
            LocalUserManager.localUsersList.Add(user);
            TextWriter console = Console.Out;
            var output = new StringWriter();
            // The stub Logger prints straight to Console, so redirecting only around AddComponent
            // captures the start-up line that the first test checks.
            Console.SetOut(output);
            new GameObject().AddComponent(typeof(MinimapPerPlayerPlugin));
            Console.SetOut(console);
            log = output.ToString();
        }

        [Fact]
        public void LoadingPatchesEveryKindOfTheGame()
        {
            // This is an exact match, so any change to the wording or count of the start-up line
            // breaks this test.
            Assert.Contains("MinimapPerPlayer aktif (12 jenis ikon dipantau).", log);
        }

        [Fact]
        public void IconIsGreyOnlyForThePlayerWhoUsedIt()
        {
            // A use by the local player greys the icon, while a use by the other player or no use
            // at all leaves it white.
            Assert.Equal("grey", Refresh(Icon(me)));
            Assert.Equal("white", Refresh(Icon(other)));
            Assert.Equal("white", Refresh(Icon(null)));
        }

        [Fact]
        public void SettingSwitchedOffWhileRunningGreysNothing()
        {
            var icon = Icon(me);
            // Active is a static entry, so the change reaches the running plug-in at once, and the
            // finally block restores it for the other tests.
            MinimapPerPlayerPlugin.Active.Value = false;
            try
            {
                Assert.Equal("white", Refresh(icon));
            }
            finally
            {
                MinimapPerPlayerPlugin.Active.Value = true;
            }
            Assert.Equal("grey", Refresh(icon));
        }

        [Fact]
        public void AnswerIsHeldForAThirdOfASecond()
        {
            var icon = Icon(null);
            Assert.Equal("white", Refresh(icon));
            Use(icon, me);
            // This refresh is still white because the answer from the refresh before the use is
            // still held.
            Assert.Equal("white", Refresh(icon));
            // 350 ms leaves a margin past a third of a second, so the next refresh asks again and
            // sees the use.
            Thread.Sleep(350);
            Assert.Equal("grey", Refresh(icon));
        }

        [Fact]
        public void NothingIsGreyedWithoutPurchaseLocalUserOrBody()
        {
            Assert.Equal("white", Refresh(new TrackedObject<ChestBehavior>(new GameObject(), () => true)));
            // Past the 0.5 s for which the local interactor is held.
            Thread.Sleep(600);
            // An empty list means there is no local user, and the LocalUser added next has a null
            // cachedBody, which covers the missing body.
            LocalUserManager.localUsersList.Clear();
            try
            {
                Assert.Equal("white", Refresh(Icon(me)));
                LocalUserManager.localUsersList.Add(new LocalUser());
                Assert.Equal("white", Refresh(Icon(me)));
            }
            finally
            {
                // This puts back the one shared user so that later tests still see me as the local
                // player.
                LocalUserManager.localUsersList.Clear();
                LocalUserManager.localUsersList.Add(user);
            }
        }

        [Fact]
        public void IconTheAddOnMadeInactiveIsLeftToIt()
        {
            bool there = false;
            var icon = Icon(null, () => there);
            Assert.Equal("grey", Refresh(icon));
            // Nothing was asked or held for it, so a use shows at once when it comes back.
            Use(icon, me);
            there = true;
            Assert.Equal("grey", Refresh(icon));
            // The colour is grey and Active is false even though stillThere now returns true, so
            // the plug-in marks the used icon inactive rather than only recolouring it.
            Assert.False(icon.Active);
        }

        private static Interactor Player()
        {
            var go = new GameObject();
            go.AddComponent(typeof(CharacterBody));
            return (Interactor)go.AddComponent(typeof(Interactor));
        }

        /// <summary>
        /// stillThere defaults to an object that is always present, and a null usedBy leaves the
        /// chest unused.
        /// </summary>
        private static TrackedObject<ChestBehavior> Icon(Interactor usedBy, Func<bool> stillThere = null)
        {
            var go = new GameObject();
            go.AddComponent(typeof(ChestBehavior));
            go.AddComponent(typeof(PurchaseInteraction));
            var icon = new TrackedObject<ChestBehavior>(go, stillThere ?? (() => true));
            if (usedBy != null) Use(icon, usedBy);
            return icon;
        }

        private static void Use(TrackedObject<ChestBehavior> icon, Interactor who)
        {
            ((PurchaseInteraction)icon.gameObject.GetComponent(typeof(PurchaseInteraction))).OnInteractionBegin(who);
        }

        private static string Refresh(TrackedObject<ChestBehavior> icon)
        {
            icon.CheckActive();
            return icon.Color;
        }
    }
}

// The host's part: a stage with the local player and one other, one object per argument (KIND,
// KIND:me or KIND:other, KIND a class of the game), the plug-in loaded as the mod loader does,
// and one refresh of each object's minimap icon.
using System;
using MiniMapLibrary.Scanner;
using MinimapPerPlayer;
using RoR2;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Interactor me = Player(true);
            Interactor other = Player(false);
            // The game and add-on assemblies are loaded with this method, before the plug-in starts.
            new GameObject().AddComponent(typeof(MinimapPerPlayerPlugin));

            foreach (string arg in args)
            {
                string[] parts = arg.Split(':');
                Type kind = typeof(PurchaseInteraction).Assembly.GetType("RoR2." + parts[0]);
                if (kind == null || !typeof(MonoBehaviour).IsAssignableFrom(kind))
                {
                    Console.WriteLine(arg + ": unknown kind");
                    continue;
                }
                var go = new GameObject();
                go.AddComponent(kind);
                var purchase = (PurchaseInteraction)(go.GetComponent(typeof(PurchaseInteraction)) ?? go.AddComponent(typeof(PurchaseInteraction)));
                if (parts.Length > 1) purchase.OnInteractionBegin(parts[1] == "me" ? me : other);

                dynamic icon = Activator.CreateInstance(typeof(TrackedObject<>).MakeGenericType(kind), go, (Func<bool>)(() => true));
                icon.CheckActive();
                Console.WriteLine(arg + ": " + icon.Color);
            }
        }

        private static Interactor Player(bool local)
        {
            var go = new GameObject();
            var body = (CharacterBody)go.AddComponent(typeof(CharacterBody));
            if (local) LocalUserManager.localUsersList.Add(new LocalUser { cachedBody = body });
            return (Interactor)go.AddComponent(typeof(Interactor));
        }
    }
}

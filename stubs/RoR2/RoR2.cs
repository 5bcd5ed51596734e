// Stand-in for the game's own assembly (RoR2): the players, their bodies and interactors, and
// purchasable objects that remember who has used them. The kinds below are empty components.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public class Interactor : MonoBehaviour { }
    public class CharacterBody : MonoBehaviour { }

    public class LocalUser
    {
        public CharacterBody cachedBody { get; set; }
    }

    public static class LocalUserManager
    {
        // Filled by the host.
        public static readonly List<LocalUser> localUsersList = new List<LocalUser>();

        public static LocalUser GetFirstLocalUser()
        {
            return localUsersList.Count > 0 ? localUsersList[0] : null;
        }
    }

    public enum Interactability { Disabled, Available }

    public class PurchaseInteraction : MonoBehaviour
    {
        private readonly HashSet<Interactor> usedBy = new HashSet<Interactor>();

        /// <summary>
        /// Only the user is recorded here, so the object turns Disabled for that one interactor
        /// alone; in the game a purchase spends the cost and can disable it for everyone.
        /// </summary>
        public void OnInteractionBegin(Interactor activator)
        {
            usedBy.Add(activator);
        }

        public Interactability GetInteractability(Interactor activator)
        {
            return usedBy.Contains(activator) ? Interactability.Disabled : Interactability.Available;
        }
    }

    public class ChestBehavior : MonoBehaviour { }
    public class GenericInteraction : MonoBehaviour { }
    public class RouletteChestController : MonoBehaviour { }
    public class ShrineBloodBehavior : MonoBehaviour { }
    public class ShrineChanceBehavior : MonoBehaviour { }
    public class ShrineCombatBehavior : MonoBehaviour { }
    public class ShrineHealingBehavior : MonoBehaviour { }
    public class ShrineRestackBehavior : MonoBehaviour { }
    public class ShrineBossBehavior : MonoBehaviour { }
    public class ScrapperController : MonoBehaviour { }
    public class SummonMasterBehavior : MonoBehaviour { }
}

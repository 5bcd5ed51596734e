// Stand-in for the minimap add-on (MiniMapLibrary): one tracked object's icon, made active or not by
// the add-on's own check on every refresh and coloured from that.
using System;
using UnityEngine;

namespace MiniMapLibrary.Scanner
{
    public class TrackedObject<T>
    {
        private readonly Func<bool> stillThere;

        public TrackedObject(GameObject gameObject, Func<bool> stillThere)
        {
            this.gameObject = gameObject;
            this.stillThere = stillThere;
        }

        public GameObject gameObject { get; }
        public bool Active { get; private set; }
        public string Color { get; private set; }

        public void CheckActive()
        {
            Active = stillThere();
            UpdateColor();
        }

        private void UpdateColor()
        {
            Color = Active ? "white" : "grey";
        }
    }
}

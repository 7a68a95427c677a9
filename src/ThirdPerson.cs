using UnityEngine;

namespace CWSkate
{
    /// <summary>
    /// First / third person view. The key toggles it; in third person the camera is pulled back
    /// from where the game puts it, ThirdPersonDistance behind along the look and
    /// ThirdPersonHeight up, and the local player's own layer (the aura halo) becomes visible.
    /// </summary>
    internal static class ThirdPerson
    {
        public static bool On { get; private set; }

        private const int LocalHiddenLayer = 29;
        private static Follow follow;

        // Called every frame by SkateManager.
        public static void Tick()
        {
            var cam = MainCamera.instance;
            if (cam == null || Player.localPlayer == null) return;
            // The mover lives on the game's camera, so it runs after the game has placed it.
            if (follow == null) follow = cam.gameObject.AddComponent<Follow>();
            if (Input.GetKeyDown(SkatePlugin.ThirdPersonKey.Value) && GlobalInputHandler.CanTakeInput())
            {
                On = !On;
                SkatePlugin.Log.LogInfo(On ? "Third person view" : "First person view");
            }
        }

        private class Follow : MonoBehaviour
        {
            private void LateUpdate()
            {
                var cam = MainCamera.instance != null ? MainCamera.instance.Cam : null;
                var p = Player.localPlayer;
                bool on = On && p != null && !p.data.dead;
                if (cam != null)
                    cam.cullingMask = on ? cam.cullingMask | (1 << LocalHiddenLayer) : cam.cullingMask & ~(1 << LocalHiddenLayer);
                if (!on) return;

                Vector3 eye = transform.position;
                Vector3 look = p.data.lookDirection.normalized;
                Vector3 want = eye - look * SkatePlugin.ThirdPersonDistance.Value + Vector3.up * SkatePlugin.ThirdPersonHeight.Value;
                // Walls stop the camera 0.2 m short, so it never looks from inside one.
                int mask = HelperFunctions.GetMask(HelperFunctions.LayerType.TerrainMap);
                if (Physics.Linecast(eye, want, out RaycastHit hit, mask, QueryTriggerInteraction.Ignore))
                    want = hit.point + (eye - want).normalized * 0.2f;
                transform.SetPositionAndRotation(want, Quaternion.LookRotation(eye + look * 2f - want));
            }
        }
    }
}

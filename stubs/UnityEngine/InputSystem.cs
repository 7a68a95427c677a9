// Stand-in for the Unity engine: the input system's action references and scene management
// (the plug-in imports the namespace; nothing in it is called).
namespace UnityEngine.InputSystem
{
    // An action bound to one key of the legacy input.
    public class InputAction
    {
        public KeyCode key;
        public bool IsPressed() => Input.GetKey(key);
    }

    public class InputActionReference : Object
    {
        public InputAction action { get; set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager { }
}

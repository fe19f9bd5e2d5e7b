using UnityEngine;

namespace Assets.Scripts
{
    /// <summary>
    /// The model that the demo view model binds its view to.
    /// </summary>
    public class GameLogic : MonoBehaviour
    {
    }
}

using EZData;
using Assets.Scripts;

namespace Assets.Scripts.UI.Views
{
    /// <summary>
    /// The view's root context, built from the model it keeps.
    /// </summary>
    public class Root : Context
    {
        public GameLogic Model { get; private set; }

        public Root(GameLogic model)
        {
            Model = model;
        }
    }
}

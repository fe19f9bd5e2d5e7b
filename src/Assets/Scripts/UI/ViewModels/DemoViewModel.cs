/*
 * On Awake, wraps the inspector-assigned GameLogic model in a Root and sets that Root as the NGUI
 * view's data context.
 */
using System;
using EZData;
using UnityEngine;
using EZMVVM;
using Assets.Scripts;
using Assets.Scripts.UI.Views;

namespace Assets.Scripts.UI.ViewModels
{
    [Serializable]
    public class DemoViewModel : MonoBehaviour
    {
        public NguiRootContext View;

        public GameLogic Model;

        public Root Root { get; private set; }

        private void Awake()
        {
            Root = new Root(Model);
            View.SetContext(Root);
        }
    }
}

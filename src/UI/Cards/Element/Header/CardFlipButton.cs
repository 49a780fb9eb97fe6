/*
 * Stores the flip callback passed to Initialize and calls it on click; OnClick calls it unchecked,
 * so Initialize must come before any click.
 */
using System;
using UnityEngine;

namespace UI.Cards.Element.Header
{
    public class CardFlipButton : MonoBehaviour
    {
        #region Fields
        Action flip;
        #endregion

        #region Methods
        public void Initialize(Action flip)
        {
            this.flip = flip;
        }

        void OnClick()
        {
            flip();
        }

        #endregion
    }
}

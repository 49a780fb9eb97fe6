/*
 * Tracks which layer of the AR menu is open and mirrors it into one view branch per menu state
 * through the ViewElementBranch base. Setting state first corrects Tier2 requests against the
 * number of experience cards. It subscribes to card removal only while in Tier2 and switches the
 * UIManager menu state when entering or leaving Card. It then rewrites every branch. Branches for
 * states up to the current one show their configured element, so deeper tiers stack on the
 * shallower ones, while Card shows only its own branch.
 */
using System.Collections.Generic;
using UI.Cards;
using UnityEngine;
using Utilities;

namespace UI.AppMenu.ArMenu {
    public class ARMenu : ViewElementBranch {
        private const string cardRootName = "Card List Root";

        /// <summary>
        /// One element name per menu state, indexed by the state's integer value.
        /// </summary>
        [SerializeField, EnumerateArrayAttribute(typeof(ARMenuState))]
        private string[] menuElements = new string[(int)ARMenuState.ElementCount];
        private ARMenuState currentState = ARMenuState.Invalid;

        public CardBase card { get; private set; }

        public ARMenuState state {
            get {
                return currentState;
            }

            set {
                // A Tier2 request with no experience column is logged and dropped, and nothing
                // else changes.
                if (value == ARMenuState.Tier2) {
                    if (!CardManager.HasCardColumn(CardColumnType.Experience)) {
                        Log.Error("ARMenu: set_state: was told to change to tier 2 when experiences are off.");
                        return;
                    }

                    //if there is only 1 tier then we need to change the state to either card or tier1.  Prevents movement
                    //to an ar tier that has no objects
                    int tierCount = CardManager.experiences.cards.Count;
                    // With exactly one experience card, a Tier2 request from Tier1 opens that card
                    // directly, and one from Card returns to Tier1. From any other state Tier2 is
                    // kept.
                    if (tierCount == 1)   {
                        if (currentState == ARMenuState.Tier1) {
                            card = CardManager.experiences.cards[0];
                            value = ARMenuState.Card;
                        }
                        else if (currentState == ARMenuState.Card) {
                            value = ARMenuState.Tier1;
                        }
                    }
                    else if (tierCount == 0) {
                        // With no experience cards, Tier2 becomes Tier1.
                        value = ARMenuState.Tier1;
                    }
                }

                // Removing a handler that was never added is harmless for C# events, so every
                // non-Tier2 state can unsubscribe without checking.
                if (CardManager.HasCardColumn(CardColumnType.Experience)) {
                    if (value == ARMenuState.Tier2) {
                        CardManager.experiences.cardRemovedEvent += CardRemoved;
                    }
                    else {
                        CardManager.experiences.cardRemovedEvent -= CardRemoved;
                    }
                }

                ARMenuState oldState = currentState;
                currentState = value;

                // Entering Card always switches to the "ARMenuCard" menu state, even when the
                // state already was Card.
                if (currentState == ARMenuState.Card) {
                    UIManager.ChangeMenuState("ARMenuCard");
                }
                else if (oldState == ARMenuState.Card && currentState != ARMenuState.Closed) {
                    UIManager.ChangeMenuState("AR");
                }

                // Every branch is rewritten on every assignment, named after the state's enum
                // name, including branches whose elements did not change.
                for (ARMenuState state = ARMenuState.Closed; state < ARMenuState.ElementCount; ++state) {
                    SetBranchElements(state.ToString(), GetMenuElementsForState(state));
                }
            }
        }

        public void ShowCard(CardBase card) {
            this.card = card;
            state = ARMenuState.Card;
        }

        private void OnDestroy() {
            if (CardManager.HasCardColumn(CardColumnType.Experience)) {
                CardManager.experiences.cardRemovedEvent -= CardRemoved;
            }
        }

        private void Close() {
            state = ARMenuState.Closed;
        }

        /// <summary>
        /// For example, while in Card only the Card branch gets its element. While in a tier, each
        /// state not later than the current one gets its element, and later states get an empty
        /// list that closes their branch.
        /// </summary>
        private string[] GetMenuElementsForState(ARMenuState stateType) {
            if (stateType > state) {
                return new string[0];
            }

            if (state == ARMenuState.Card && stateType != ARMenuState.Card) {
                return new string[0];
            }


            return new string[] { menuElements[(int)stateType] };
        }

        /// <summary>
        /// Opens at Tier1 only when a retake was just pressed. The flag is cleared so that only
        /// this start sees it.
        /// </summary>
        private void Start() {
			state = ImageReview.ButtonRetake.pressedRetake ? ARMenuState.Tier1 : ARMenuState.Closed;
            ImageReview.ButtonRetake.pressedRetake = false;
        }

        private void CardRemoved(CardBase cardBase) {
            // The zero-delay Invoke moves the tier check out of the event callback. The IsInvoking
            // check keeps several removals from queuing more than one check.
            if (state > ARMenuState.Tier1 && !IsInvoking("CheckTiers")) {
                Invoke("CheckTiers", 0.0f);
            }
        }

        private void CheckTiers() {
            if (state > ARMenuState.Tier1) {
                Tier[] tiers = GetComponentsInChildren<Tier>();
                foreach (Tier tier in tiers) {
                    // Any level-2 tier left with fewer than two buttons drops the menu back to
                    // Tier1.
                    if (tier.tierLevel == TierLevel.TierLevel2 && tier.buttonCount < 2) {
                        state = ARMenuState.Tier1;
                    }
                }
            }
        }
    }
}

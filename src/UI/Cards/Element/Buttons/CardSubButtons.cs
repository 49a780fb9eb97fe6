/*
 * Builds and drives the row of sub-menu buttons under a card. Initialize stores the card and
 * callbacks, hands SetState back to the caller, and builds buttons from the card's button mask:
 * one per card ID for CardButton and one for each other type whose bit is set, each created
 * inactive from a prefab. SetState then shows or hides each button through a per-type predicate,
 * remembers the state, and realigns the grid when anything changed. While the card is Front or
 * Back, a mask refresh on the card rebuilds the buttons on the main thread and reapplies that
 * state, and clicks are routed back by button name in ButtonClicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UI.AppMenu;
using UI.Cards.Element;
using UnityEngine;

namespace UI.Cards.Element.Buttons
{
    public class CardSubButtons : MonoBehaviour
    {
        /// <summary>
        /// Grid repositioned after visibility changes; when unassigned, SetState skips realignment.
        /// </summary>
        [SerializeField]
        private UIGrid grid;
        private static GameObject[] _buttonPrefabs = null;
        /// <summary>
        /// One prefab per ButtonType index, loaded once from _Cards/_SubMenuButtons/ by enum name
        /// and shared by all instances; the loop starts at Link, so any index below Link stays
        /// null, and a missing resource leaves a null entry.
        /// </summary>
        private static GameObject[] buttonPrefabs
        {
            get
            {
                if( _buttonPrefabs != null ) return _buttonPrefabs;
                _buttonPrefabs = new GameObject[(int)ButtonType.Total];
                for( ButtonType type = ButtonType.Link; type < ButtonType.Total; ++type )
                {
                    _buttonPrefabs[(int)type] = (GameObject)Resources.Load( "_Cards/_SubMenuButtons/" + type.ToString() );
                }
                return _buttonPrefabs;
            }
        }

        private static string[] _buttonNames;
        /// <summary>
        /// Object names for non-card buttons, built once: a letter counted from 'a' by index, a
        /// space, then the enum name, so index 2 gives "c " plus the name of ButtonType 2.
        /// AddButton gives buttons these names and ButtonClicked maps a clicked name back to its
        /// ButtonType with Array.IndexOf, so both depend on this table.
        /// </summary>
        private static string[] buttonNames
        {
            get
            {
                if( _buttonNames != null ) return _buttonNames;

                _buttonNames = new string[(int)ButtonType.Total];

                for( int i = 0; i < (int)ButtonType.Total; ++i )
                {
                    _buttonNames[i] = string.Format( "{0} {1}", (char)('a' + i), (ButtonType)i );
                }
                return _buttonNames;
            }
        }

        private static System.Func<CardBase, CardState, bool>[] _buttonActivationFunctions;
        /// <summary>
        /// Visibility predicates, indexed by ButtonType value in SetState, so their order must
        /// follow the enum. Entry i tests bit 1 &lt;&lt; i of the card's mask for the given state;
        /// the fifth and sixth also need a Favorites column and show only when the card is not, or
        /// is, already a favorite. The last is true when no bit except 0x8000 is set and the state
        /// is not None: mask 0x8000 leaves 0 and shows it, 0x8001 leaves 1 and hides it.
        /// </summary>
        private static System.Func<CardBase, CardState, bool>[] buttonActivationFunctions
        {
            get
            {
                if( _buttonActivationFunctions != null ) return _buttonActivationFunctions;

                return _buttonActivationFunctions = new System.Func<CardBase, CardState, bool>[]
                {
                    (card, state) => (card.GetButtonMaskForCardState(state) & 1) == 1,
                    (card, state) => (card.GetButtonMaskForCardState(state) & 2) == 2,
                    (card, state) => (card.GetButtonMaskForCardState(state) & 4) == 4,
                    (card, state) => (card.GetButtonMaskForCardState(state) & 8) == 8,
                    (card, state) => (card.GetButtonMaskForCardState(state) & 16) == 16 && CardManager.HasCardColumn( CardColumnType.Favorites ) && !CardManager.favorites.Contains( card ),
                    (card, state) => (card.GetButtonMaskForCardState(state) & 32) == 32 && CardManager.HasCardColumn( CardColumnType.Favorites ) && CardManager.favorites.Contains( card ),
                    (card, state) => (card.GetButtonMaskForCardState(state) & 64) == 64,
                    (card, state) => (card.GetButtonMaskForCardState(state) & 128) == 128,
                    (card, state) => (card.GetButtonMaskForCardState(state) & 256) == 256,
                    (card, state) => (card.GetButtonMaskForCardState(state) & 512) == 512,
                    (card, state) => (card.GetButtonMaskForCardState(state) & 1024) == 1024,
                    (card, state) => (card.GetButtonMaskForCardState(state) & 2048) == 2048,
                    (card, state) => (card.GetButtonMaskForCardState(state) & 4096) == 4096,
                    (card, state) => (card.GetButtonMaskForCardState(state) & 8192) == 8192,
                    (card, state) => (card.GetButtonMaskForCardState(state) & ~0x8000) == 0 && state != CardState.None
                };
            }
        }

        /// <summary>
        /// Buttons per ButtonType index: CardButton holds one per card ID in CardIDs order, other
        /// types at most one at index 0, and a type whose mask bit is unset gets an empty list.
        /// </summary>
        [NonSerialized]
        private List<UIButton>[] buttons = new List<UIButton>[(int)ButtonType.Total];
        private CardBase card;                                  // card the buttons are for
        private Transform transformCache;                       // transform of this GameObject
        private System.Action<bool> closeAction;                // Action to close the card
        /// <summary>
        /// Count of CardButton entries to build and toggle; only a GeneralCard with CardIDs updates
        /// it, otherwise it keeps its previous value, zero at first.
        /// </summary>
        private int numCardButtons;
        /// <summary>
        /// Called with a favorite's ID and the Favorites column after the card closes from a
        /// card-button click.
        /// </summary>
        private System.Action<int, CardColumnType> switchCard;

        /// <summary>
        /// The card and transform cache are set before InitializeButtons, which parents new buttons
        /// to that transform, and RefreshMasks runs before the buttons are built from the mask.
        /// SetState goes out through switchStates; until the caller uses it every button stays
        /// inactive.
        /// </summary>
        public void Initialize( CardBase cardBase, System.Action<bool> closeAction, out System.Action<CardState> switchStates, System.Action<int, CardColumnType> switchCard )
        {
            card = cardBase;
            transformCache = transform;
            this.closeAction = closeAction;
            switchStates = SetState;
            this.switchCard = switchCard;

            card.RefreshMasks();

            InitializeButtons();
        }

        /// <summary>
        /// Installed as the card's masksRefreshedAction while Front or Back is shown. The rebuild
        /// is queued onto the main thread because it creates and destroys Unity objects, and the
        /// last state is reapplied because rebuilt buttons start inactive.
        /// </summary>
        private void ApplyNewButtonMask()
        {
            Loom.QueueOnMainThread( () =>
            {
                InitializeButtons();
                ApplyLastButtonState();
            } );
        }

        /// <summary>
        /// Skips None and Total, so a rebuild while in those states leaves every button inactive.
        /// </summary>
        private void ApplyLastButtonState()
        {
            if( lastState != CardState.None && lastState != CardState.Total )
            {
                SetState( lastState );
            }
        }

        private void InitializeButtons()
        {
            // Taken before the loop because the CardButton branch below builds this many buttons.
            if( card is GeneralCard && (card as GeneralCard).CardIDs != null )
            {
                numCardButtons = (card as GeneralCard).CardIDs.Length;
            }
            for( int i = 0; i < (int)ButtonType.Total; ++i )   // add and remove the local buttons
            {
                // DestroyImmediate removes old buttons at once, before replacements with the same
                // names are added under the same parent.
                if( buttons[i] != null )  // clean up existing buttons
                {
                    for( int j = 0, len = buttons[i].Count(); j < len; ++j ) // clean up existing cardbutton
                    {
                        UIButton button = buttons[i][j];

                        if( button != null )
                        {
                            if( button.gameObject != null ) UnityEngine.Object.DestroyImmediate( button.gameObject );
                            buttons[i][j] = null;
                        }
                    }
                    buttons[i] = null;  // clean up existing Collection
                }
                buttons[i] = new List<UIButton>();
                // << binds tighter than &, so this tests bit i: with i = 3 and mask 0b1010, 10 & 8
                // = 8 and the button is built.
                if( (card.GetButtonMask() & 1 << i) == 1 << i )   // card defines it has this button so lets init it
                {
                    if( i == (int)ButtonType.CardButton )
                    {
                        for( int j = 0; j < numCardButtons; j++ )
                        {
                            if( card is GeneralCard && ( card as GeneralCard ).CardIDs != null )
                            {
                                // An ID whose card is among the favorites takes that card's title;
                                // any other stays "Locked".
                                string title = "Locked";
                                bool buttonEnabled = false;
                                int id = ( card as GeneralCard ).CardIDs[j];
                                if( CardManager.HasCardColumn( CardColumnType.Favorites ) )
                                {
                                    List<CardBase> cards = CardManager.favorites.cards.Where( x => x.ID == id ).ToList();
                                    if( cards.Count > 0 )
                                    {
                                        title = cards[0].Title;
                                        buttonEnabled = true;
                                    }
                                }
                                GameObject prefab = buttonPrefabs[i];
                                // For a MissionCard the two ButtonType values after CardButton act
                                // as prefabs: i + 2 when the ID is found in favorites, i + 1 when
                                // not; buttonEnabled only picks this prefab.
                                if( card is MissionCard ) prefab = buttonEnabled ? buttonPrefabs[i + 2] : buttonPrefabs[i + 1];
                                // Named by card ID so ButtonClicked can parse it; j equals the
                                // list's count here, as AddButton requires.
                                AddButton( i, id.ToString(), j, prefab );
                                SetLabel( i, j, title );
                            }
                        }
                    }
                    else
                    {
                        AddButton( i, buttonNames[i], 0, buttonPrefabs[i] );
                    }
                }
            }

            // SPECIFIC CARD ELEMENTS
            switch( card.GetType().Name )
            {
                // Matched on the exact runtime class name, so a class derived from OfferCard under
                // another name skips this block.
                case "OfferCard":
                    OfferCard offerCard = card as OfferCard;
                    if( offerCard != null )
                    {
                        // ExpireDate and OfferCode exist only when the mask set their bits,
                        // otherwise just a warning is logged; the first UILabel, searched
                        // including inactive children since buttons start inactive, gets the
                        // localized prefix and value.
                        if( buttons[(int)ButtonType.ExpireDate] != null && buttons[(int)ButtonType.ExpireDate].Count > 0 )
                        {
                            UILabel[] labels = buttons[(int)ButtonType.ExpireDate][0].GetComponentsInChildren<UILabel>( true );
                            if( labels.Length > 0 )
                            {
                                labels[0].text = string.Format( "{0} {1}", Localization.Localize( "cardButtonExpires" ), offerCard.Expiration );
                            }
                            else
                            {
                                Utilities.Log.Error( "CardSubButtons: Initialize: Could not find the label of the button type Expires" );
                            }
                        }
                        else
                        {
                            Utilities.Log.Warning( "CardSubButtons: Initialize: OfferCard missing experation." );
                        }

                        if( buttons[(int)ButtonType.OfferCode] != null && buttons[(int)ButtonType.OfferCode].Count > 0 )
                        {
                            UILabel[] labels = buttons[(int)ButtonType.OfferCode][0].GetComponentsInChildren<UILabel>( true );
                            if( labels.Length > 0 )
                            {
                                labels[0].text = string.Format( "{0} {1}", Localization.Localize( "cardButtonCode" ), offerCard.OfferCode );
                            }
                            else
                            {
                                Utilities.Log.Error( "CardSubButtons: Initialize: Could not find the label of the button type Code" );
                            }
                        }
                        else
                        {
                            Utilities.Log.Warning( "CardSubButtons: Initialize: OfferCard missing code." );
                        }
                    }
                    else
                    {
                        Utilities.Log.Error( "CardSubButtons: Initialize: Card type name of \"OfferCard\" could not be cast as an OfferCard class" );
                    }
                    break;
            }
        }

        /// <summary>
        /// Instantiates a button under this object at identity position and scale, hidden until
        /// SetState shows it. index must equal the list's count before the Add, because the new
        /// button is read back at buttons[buttonIt][index]. The click handler is bound by method
        /// name, so renaming ButtonClicked breaks every button.
        /// </summary>
        private void AddButton( int buttonIt, string name, int index, GameObject prefab )
        {
            GameObject buttonObj = (GameObject)Instantiate( prefab );                                   // instantiate the button
            buttonObj.transform.parent = transformCache;                                                // set parent
            buttonObj.transform.localPosition = Vector3.zero;                                           // set local position
            buttonObj.transform.localScale = Vector3.one;                                               // set local scale
            Destroy( buttonObj.GetComponent<UIPanel>() );                                               // destroy panel on button, we only need it for grid organization
            Destroy( buttonObj.GetComponent<Rigidbody>() );                                             // we dont want anything with physics here, but we need the collider
            buttonObj.name = name;                                                                      // name the button based on button type
            buttons[buttonIt].Add( buttonObj.GetComponent<UIButton>() );                                // grab the uibutton component
            buttons[buttonIt][index].onClick.Add( new EventDelegate( this, "ButtonClicked" ) );         // add button click callback
            buttonObj.SetActive( false );                                                               // deactiavte it.
        }

        /// <summary>
        /// Includes inactive labels because the button is still inactive when labelled.
        /// </summary>
        private void SetLabel( int buttonIt, int index, string text )
        {
            GameObject button = buttons[buttonIt][index].gameObject;
            button.transform.GetComponentInChildren<UILabel>(true).text = text;
        }

        private CardState lastState;

        /// <summary>
        /// Toggles only buttons whose active flag differs; the grid is realigned only when
        /// something changed, the state is not None, a grid is set and this object is active in the
        /// hierarchy.
        /// </summary>
        private void SetState( CardState state )
        {
            lastState = state;

            // add call back if we are in Front/Back, this is needs refreshed for AR, and local runtime cards
            if( state == CardState.Front || state == CardState.Back )
            {
                // While Front or Back, a refreshed mask rebuilds the buttons through
                // ApplyNewButtonMask; other states detach it.
                card.masksRefreshedAction = ApplyNewButtonMask;
            }
            else
            {
                card.masksRefreshedAction = null;
            }

            bool setStateWasChanged = false;                            // local bool to check if we had to update the grid system
            for( int i = 0; i < (int)ButtonType.Total; ++i )            // visible state muck
            {
                if( buttons[i] != null && buttons[i].Count > 0 )
                {
                    if( i != (int)ButtonType.CardButton )
                    {
                        bool visible = buttonActivationFunctions[i]( card, state );
                        GameObject btnGo = buttons[i][0].gameObject;
                        if( btnGo.activeSelf != visible )
                        {
                            setStateWasChanged = true;
                            btnGo.SetActive( visible );
                        }
                    }
                    else
                    {
                        // All card buttons share one predicate, so they show or hide together.
                        for( int j = 0; j < numCardButtons; j++ )
                        {
                            bool visible = buttonActivationFunctions[i]( card, state );
                            GameObject btnGo = buttons[i][j].gameObject;
                            if( btnGo.activeSelf != visible )
                            {
                                setStateWasChanged = true;
                                btnGo.SetActive( visible );
                            }
                        }
                    }
                }
            }

            if( setStateWasChanged && state != CardState.None && grid && gameObject.activeInHierarchy )
            {
                AllignButtonGrid();
            }
        }

        private FieldInfo _grids_mDragField;
        /// <summary>
        /// UIGrid's private mDrag field, found by reflection and cached per instance; null if
        /// absent, in which case AllignButtonGrid only repositions.
        /// </summary>
        private FieldInfo grids_mDragField
        {
            get
            {
                if( _grids_mDragField != null ) return _grids_mDragField;

                return _grids_mDragField = typeof( UIGrid ).GetField( "mDrag", BindingFlags.NonPublic | BindingFlags.Instance );
            }
        }

        private void AllignButtonGrid()
        {
            // This code was created due to a bug in the UIGrid NGUI script

            if( grids_mDragField != null ) grids_mDragField.SetValue( grid, null );
            grid.Reposition();
        }

        /// <summary>
        /// The clicked name is looked up in buttonNames; card buttons carry numeric names, so
        /// IndexOf gives -1 and control falls to default, where "42" parses to card ID 42. A listed
        /// type with no case here also reaches default, fails to parse and goes to
        /// card.CardButtonPressed.
        /// </summary>
        public void ButtonClicked()
        {
            // get index of current button
            ButtonType buttonType = (ButtonType)Array.IndexOf( buttonNames, UIButton.current.name );
            switch( buttonType )  // determine action
            {
                case ButtonType.Share: // no local implementation
                    Utilities.Log.Verbose( "CardSubButtons: ButtonClicked: Share" );
                    card.Share();
                    break;
                case ButtonType.AddToFavorites:
                    // Adding or removing a favorite closes the card with true; without a Favorites
                    // column it only logs.
                    if( CardManager.HasCardColumn( CardColumnType.Favorites ) )
                    {
                        CardManager.favorites.Add( card );
                        closeAction( true );
                    }
                    else
                    {
                        Utilities.Log.Error( "CardSubButtons: ButtonClicked: AddToFavorites pressed when manager does not have favorites configured." );
                    }
                    break;
                case ButtonType.DeleteFromFavorites:
                    if( CardManager.HasCardColumn( CardColumnType.Favorites ) )
                    {
                        CardManager.favorites.Remove( card );
                        closeAction( true );
                    }
                    else
                    {
                        Utilities.Log.Error( "CardSubButtons: ButtonClicked: DeleteFromFavorites pressed when manager does not have favorites configured." );
                    }
                    break;
                case ButtonType.Print: // no local implementation
                    Utilities.Log.Verbose( "CardSubButtons: ButtonClicked: Print" );
                    card.Print();
                    break;
                case ButtonType.Scan:
                    Utilities.Log.Verbose( "CardSubButtons: ButtonClicked: Scan" );
                    ApplicationManager.Instance.ChangeState( ApplicationManager.ApplicationState.AR );
                    break;
                default:
                    int cardID = -1;
                    // An ID with no matching favorite, as on a "Locked" button, does nothing.
                    if( int.TryParse( UIButton.current.name, out cardID ) )
                    {
                        if( CardManager.HasCardColumn( CardColumnType.Favorites ) )
                        {
                            List<CardBase> cards = CardManager.favorites.cards.Where( x => x.ID == cardID ).ToList();
                            if( cards.Count > 0 )
                            {
                                // The switch is deferred until the card finishes closing, through
                                // the parent element's closeMethod, which gets its own back then and
                                // runs it, as after any close.
                                CardElement element = transform.FindInParents<CardElement>();
                                System.Action elementClose = element.closeMethod;
                                element.closeMethod = () =>
                                {
                                    element.closeMethod = elementClose;
                                    elementClose();
                                    switchCard( cardID, CardColumnType.Favorites );
                                };
                                closeAction( false );
                            }
                        }
                    }
                    else
                    {
                        card.CardButtonPressed( buttonType );
                    }
                    break;
            }
        }
    }
}

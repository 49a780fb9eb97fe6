/*
 * Builds the card columns chosen by flags and exposes them through static members that use the
 * single instance set by Configure. Discover and Offers are streamed: RefreshCardStreams requests
 * cards, and CardsReturned drops null entries, sorts by ID and splits offers from the rest. It
 * then queues each column's setter on the main thread only when that column's contents changed. On
 * a failed download the manager registers for connectivity; regaining full connectivity
 * unregisters it and refreshes. Resuming the app also refreshes.
 */
namespace UI.Cards {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using UI.Cards.Columns;
	using UnityEngine;
	using Utilities;
	
	public class CardManager : MonoBehaviour, IConnectivityResponder {
		/// <summary>
		/// Only configured columns have an entry, which is what HasCardColumn checks.
		/// </summary>
		private readonly Dictionary<CardColumnType, ColumnData> columnData = new Dictionary<CardColumnType, ColumnData>();
		/// <summary>
		/// Set by Configure; before that, the column accessors return null and DontAllowSharing
		/// returns true.
		/// </summary>
		static CardManager instance = null;
		private int maxCards;
		/// <summary>
		/// Lets several refresh triggers in one frame produce a single request.
		/// </summary>
		private int lastFrameRefreshed = 0;
		private bool dontAllowSharing = false;

		/// <summary>
		/// Called when the connectivity status changed.
		/// </summary>
		/// <param name="connectivity">The new connectivity status.</param>
		public void GotConnectionResponse( ConnectivityStatus connectivity ) {
			// Only full connectivity triggers a retry, and unregistering first makes it happen
			// once per failure.
			if( connectivity == ConnectivityStatus.FullConnectivity ) {
				IOManager.UnregisterConnectivityResponder( this );
				RefreshCardStreams();
			}
		}
		/// <summary>
		/// Filled through out parameters by the streamed columns' constructors; they stay null for
		/// columns not configured, which CardsReturned checks.
		/// </summary>
		Func<CardBase[]> getDiscoverCards;
		Func<OfferCard[]> getOfferCards;
		Action<CardBase[]> setDiscoverCards;
		Action<OfferCard[]> setOfferCards;

		public void Configure( int maxCards, int columnTypeFlags, bool dontAllowSharing ) {
			instance = this;
			this.maxCards = maxCards;
			this.dontAllowSharing = dontAllowSharing;
			columnData.Clear();

			for( var cardColumnType = CardColumnType.Discover ; cardColumnType < CardColumnType.NUMBER_OF_CARD_COLUMNS ; ++cardColumnType ) {
				// A column is included when its bit, 1 << (int)type, is set in columnTypeFlags.
				if( ( columnTypeFlags & ( 1 << (int)cardColumnType ) ) != ( 1 << (int)cardColumnType ) ) {
					continue;
				}
				// Experience has no empty text; the others use "empty" plus the type name, for
				// example "emptyFavorites".
				var emptyText = cardColumnType == CardColumnType.Experience ? string.Empty : string.Format( "empty{0}", cardColumnType.ToString() );
				ColumnData data  = null;
				switch( cardColumnType ) {
					case CardColumnType.Discover:
						data = new ColumnDataStreamed< CardBase >( emptyText, out getDiscoverCards, out setDiscoverCards );
						break;
					case CardColumnType.Offers:
						data = new ColumnDataStreamed< OfferCard >( emptyText, out getOfferCards, out setOfferCards );
						break;
					case CardColumnType.Favorites:
						data = new ColumnDataCurated(
							emptyText,
							maxCards,
							GlobalDataKeys.PlayerPrefKeys.FAVOURITES_KEY,
							(CardBase card ) => {
								if( card.Experience == null ) {
									ApplicationManager.Instance.GetAnalyticsWrapper().LogFavorite( card.ID.ToString(), card.URL, string.Empty, string.Empty, string.Empty, string.Empty );
								} else {
									ApplicationManager.Instance.GetAnalyticsWrapper().LogFavorite( card.ID.ToString(), card.URL, card.Experience.TargetID, card.Experience.id, card.Experience.ProjectID, card.Experience.ContentID );
								}
							}
						);
						break;
					case CardColumnType.Experience:
						data = new ColumnDataHashTable();
						break;
					default:
						// Column types without a case are skipped without logging.
						continue;
				}
				if( data != null ) {
					columnData[ cardColumnType ] = data;
				} else {
					Log.Error( string.Format( "CardManager: Configure: ColumnData for {0} was not defined.", cardColumnType ) );
				}
			}

			RefreshCardStreams();

			// Resuming the app refreshes the streams; OnDestroy removes this handler.
			ApplicationManager.DoOnApplicationPause += DoOnApplicationPause;
		}

		public static ColumnDataCurated favorites {
			// Casting a null column yields null, so these return null when the column is missing.
			get { return (ColumnDataCurated)GetCardColumn( CardColumnType.Favorites ); }
		}
		
		public static ColumnDataStreamed< CardBase > discover {
			get { return (ColumnDataStreamed< CardBase >)GetCardColumn( CardColumnType.Discover ); }
		}

		public static ColumnDataStreamed< OfferCard > offers {
			get { return (ColumnDataStreamed< OfferCard >)GetCardColumn( CardColumnType.Offers ); }
		}

		public static ColumnDataHashTable experiences {
			get { return (ColumnDataHashTable)GetCardColumn( CardColumnType.Experience ); }
		}

		public static bool HasCardColumn( CardColumnType column ) {
			return instance != null ? instance.columnData.ContainsKey( column ) : false;
		}

		public static ColumnData GetCardColumn( CardColumnType column ) {
			return HasCardColumn( column ) ? instance.columnData[ column ] : null;
		}

		public static bool DontAllowSharing {
			// With no instance, sharing is treated as disallowed.
			get { return ( instance == null || instance.dontAllowSharing ); }
		}

		public static void RefreshCardStreams() {
			// Any call after the first in the same frame returns at once.
			if( instance.lastFrameRefreshed == Time.frameCount )
				return;

			instance.lastFrameRefreshed = Time.frameCount;

			if( HasCardColumn( CardColumnType.Discover ) || HasCardColumn( CardColumnType.Offers ) ) {
				// One request serves both streamed columns.
				IOManager.GetCardStream( instance.CardsReturned, instance.maxCards );
			}
		}

		void DoOnApplicationPause( bool pause ) {
			if ( pause == false ) {
				RefreshCardStreams();
			}
		}

		void OnDestroy() {
			ApplicationManager.DoOnApplicationPause -= DoOnApplicationPause;
		}
		
		void CardsReturned( CardBase[] newCards, string url, string error ) {
			// A cancelled request raises a soft error and any other failure a hard error; both
			// then wait for connectivity to retry.
			if( string.IsNullOrEmpty( error ) == false || newCards == null ) {
				if( string.Compare( error, GlobalDataKeys.IO.CANCELED, StringComparison.OrdinalIgnoreCase ) != 0 ) {
					ErrorSystem.RaiseHardError( new UnityException( "Card Manager: Cards Returned: " + error ), GlobalDataKeys.ErrorKeys.DOWNLOAD_ERROR );
				} else {
					ErrorSystem.RaiseSoftError( new UnityException( "Card Manager: Cards Returned: " + error ) );
				}
				
				IOManager.RegisterConnectivityResponder( this );
				return;
			}
			// Sorted by ID so ListsAreEqual can compare element by element and repeat downloads
			// leave the columns untouched.
			// Cards of an unknown kind come back null and are left out.
			newCards = newCards.Where( ( c ) => c != null ).ToArray();
			Array.Sort( newCards, ( cb1, cb2 ) => cb1.ID.CompareTo( cb2.ID ) );
			// Splitting uses the exact runtime type, so only cards whose type is exactly OfferCard
			// go to Offers. A missing column gets an empty array.
			CardBase[] newDiscoverCards = HasCardColumn( CardColumnType.Discover ) ? newCards.Where( ( c ) => c.GetType() != typeof( OfferCard ) ).ToArray() : new CardBase[ 0 ];
			OfferCard[] newOfferCards = HasCardColumn( CardColumnType.Offers ) ? Array.ConvertAll< CardBase, OfferCard >( newCards.Where( ( c ) => c.GetType() == typeof( OfferCard ) ).ToArray(), ( card ) => (OfferCard)card ) : new OfferCard[ 0 ];

			// The setter runs only on a real change and is queued on the main thread.
			if( getDiscoverCards != null && !ListsAreEqual( newDiscoverCards, getDiscoverCards() ) ) {
				Loom.QueueOnMainThread( () => {
					setDiscoverCards( newDiscoverCards );
				} );
			}
			if( getOfferCards != null && !ListsAreEqual( newOfferCards, getOfferCards() ) ) {
				Loom.QueueOnMainThread( () => {
					setOfferCards( newOfferCards );
				} );
			}
		}

		/// <summary>
		/// Two sequences are equal when they have the same length and each pair matches by Equals
		/// in order. Two nulls are equal; one null is not.
		/// </summary>
		static bool ListsAreEqual( IEnumerable list1, IEnumerable list2 ) {
			if( list1 == null || list2 == null )
				return ( list1 == null && list2 == null );

			var it1 = list1.GetEnumerator();
			var it2 = list2.GetEnumerator();
			while( it1.MoveNext() ) {
				if( !it2.MoveNext() || !it1.Current.Equals( it2.Current ) ) {
					return false;
				}
			}
			// By now it1 is exhausted, so this catches list2 being longer: [a,b] against [a,b,c]
			// is false.
			if( it1.MoveNext() || it2.MoveNext() ) {
				return false;
			}

			return true;
		}
	}
}

/*
 * Builds the carousel of card columns. Start creates one spawn root for each card column that
 * exists and has the branch spawn a column under each root; once every column reports its intro
 * finished, it rotates to the starting column. Each spawned column claims its data through
 * RegisterElement, which also makes the Rotator rescan its elements.
 */
using System.Collections;
using System.Collections.Generic;
using UI.Cards;
using UnityEngine;

namespace UI.AppMenu.Carousel
{
	public class ElementSpawner : ViewElementBranch
	{
		public class SpawnerData
		{
			public readonly CardColumnType columnType;
			public readonly int index;
			public readonly string rootName;
			public bool isAppliedToSpawner;
			public bool finishedIntro;

			public SpawnerData(CardColumnType columnType, int index, string rootName)
			{
				this.columnType = columnType;
				// An out-of-range type is logged but still stored.
				if (this.columnType <= CardColumnType.Invalid || this.columnType >= CardColumnType.Experience)
				{
					Utilities.Log.Error("CarouselMenu: SpawnerData: SpawnerData_constructor: Invalid column type.");
				}
				this.index = index;
				this.rootName = rootName;
			}
		}

		private readonly List<SpawnerData> spawnersNeeded = new List<SpawnerData>();
		private Rotator rotator;
		public static CardColumnType startingCardColumn = CardColumnType.Discover;

		[SerializeField]
		private string cardColumnPath = "_AppMenu/_Main/Card Column";

		public void RegisterElement(out SpawnerData spawnerData)
		{
			// Hands out the first entry not yet marked as applied, or null when all are applied.
			// The caller gets the shared object, so any flags it sets are seen by Start.
			spawnerData = spawnersNeeded.Find((SpawnerData sData) => !sData.isAppliedToSpawner);
			rotator.FindElements();
		}

		public void Close()
		{
			foreach (SpawnerData item in spawnersNeeded)
			{
				SetBranchElements(item.rootName, new string[0]);
			}
		}

		private void Awake()
		{
			rotator = GetComponent<Rotator>();
		}

		private IEnumerator Start()
		{
			spawnersNeeded.Clear();
			int startingIndex = 0;
			int index = 0;
			for (CardColumnType columnIt = CardColumnType.Discover; columnIt < CardColumnType.Experience; columnIt++)
			{
				if (CardManager.HasCardColumn(columnIt))
				{
					// If the starting column does not exist, startingIndex stays 0.
					if (startingCardColumn == columnIt)
					{
						startingIndex = index;
					}
					// index counts only existing columns, so when Discover exists its root is "0
					// Spawner Discover".
					string rootName = string.Format("{0} Spawner {1}", index, columnIt.ToString());
					spawnersNeeded.Add(new SpawnerData(columnIt, index++, rootName));
				}
			}
			int count = spawnersNeeded.Count;
			for (int i = 0; i < count; i++)
			{
				SetBranchElements(spawnersNeeded[i].rootName, new string[1]
				{
					cardColumnPath
				});
			}
			// Polls once per frame until no entry is still in its intro.
			while (spawnersNeeded.Find((SpawnerData sData) => !sData.finishedIntro) != null)
			{
				yield return new WaitForEndOfFrame();
			}
			rotator.SwitchToIndex(startingIndex);
		}
	}
}

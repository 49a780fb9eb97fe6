/*
 * Creates and keeps one CardList per column type under offsetRoot, in column-type order. It moves
 * the shared GUI camera sideways as the Rotator turns, so each list comes into view. Adding a list
 * collects its ReInit and Close methods into events, re-sorts the lists and re-runs every ReInit,
 * so each list recomputes its index and x position. Deactivate closes all lists through the same
 * event. The static guiCamera is set on enable from the first child camera and cleared on destroy.
 */
using System;
using System.Collections.Generic;

using UI.AppMenu.Carousel;

using UnityEngine;

namespace UI.Cards.Lists
{
	public class ListRoot : MonoBehaviour
	{
		[SerializeField]
		private GameObject cardListPrefab = null;

		[SerializeField]
		private Transform offsetRoot = null;

		[SerializeField]
		private float listOffset = 1000.0f;

		public static Camera guiCamera { get; private set; }

		private Transform cameraTransform;
		private Rotator rotator;
		private float degreeStep;

		private readonly List<CardList> cardListInstances = new List<CardList>();
		private event Action<ListRoot> reInitLists = (ListRoot cl) => {};
		private event Action closeLists = () => {};

		public float listOffsetDistance { get { return this.listOffset; } }

		public int GetIndexOfListType(CardColumnType listType)
		{
			return this.cardListInstances.FindIndex(cl => { return cl.listType == listType; });
		}
		/// <summary>
		/// Returns the existing list if one already has this type. The first call caches the camera
		/// transform and hooks RotateCamera to the rotator, which relies on OnEnable having set
		/// guiCamera.
		/// </summary>
		public CardList AddList(CardColumnType listType)
		{
			CardList newCardListInstance = cardListInstances.Find(cl => { return cl.listType == listType; });
			Rotator rotator = FindObjectOfType<Rotator>();

			if (!this.cameraTransform)
			{
				this.cameraTransform = guiCamera.transform;

				if (rotator)
				{
					this.rotator = rotator;
					this.degreeStep = rotator.degreeStep;
					rotator.rotateEvent += this.RotateCamera;
				}
			}

			if (!newCardListInstance)
			{
				GameObject newObj = Instantiate(this.cardListPrefab) as GameObject;
				newObj.transform.parent = this.offsetRoot;
				newCardListInstance = newObj.GetComponentInChildren<CardList>(true);

				Action<ListRoot> reInitMethod = null;
				Action closeMethod = null;
				newCardListInstance.Initialize(listType, rotator, out reInitMethod, out closeMethod);

				// Removing the method before adding it keeps a single subscription per method.
				this.reInitLists -= reInitMethod; // In case it somehow already existed.
				this.reInitLists += reInitMethod;

				this.closeLists -= closeMethod;
				this.closeLists += closeMethod;

				this.cardListInstances.Add(newCardListInstance);
				this.cardListInstances.Sort((a, b) => { return a.listType.CompareTo(b.listType); });

				// Every list re-runs ReInit, because inserting a type can shift the index of each
				// list after it.
				this.reInitLists(this);

				// The object is activated last, so the list's Start runs only after Initialize and
				// ReInit.
				newObj.SetActive(true);
			}

			return newCardListInstance;
		}

		private void OnEnable()
		{
			guiCamera = base.gameObject.GetComponentsInChildren<Camera>()[0];
		}
		private void OnDestroy()
		{
			guiCamera = null;
			if (this.rotator)
			{
				this.rotator.rotateEvent -= this.RotateCamera;
			}
		}
		/// <summary>
		/// For example, with degreeStep 90, angle 180 and listOffset 1000, step is 2 and the camera
		/// x is -2000. A degreeStep of 0 keeps the camera at 0.
		/// </summary>
		private void RotateCamera(float angle)
		{
			float step = this.degreeStep != 0.0f ? angle / this.degreeStep : 0.0f;
			this.cameraTransform.localPosition = Vector3.right * (-this.listOffset * step);
		}
		private void Deactivate()
		{
			this.closeLists();
		}
	}
}

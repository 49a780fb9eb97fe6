/*
 * Positions one carousel entry on a ring around its parent. In Awake the entry registers with the
 * ElementSpawner to get its spawner data, takes its id from that data and localizes its label from
 * the column type. Init stores the entry's index, radius and angular offset, and returns Rotate so
 * the owner can move the entry each time the shared angle changes. OnClick reports the stored
 * index through the switchIndex callback, so Init must run before any click is handled.
 */
using System;


using UI.Cards.Element.Header;

using UnityEngine;

namespace UI.AppMenu.Carousel
{
	public class Element : MonoBehaviour, IRotatorElement
	{
		public string id { get; private set; }

		private ElementSpawner.SpawnerData spawnerData;

		private Transform parentTransform;
		private Transform transformCache;
		private UIWidget widget;

		private int index;

		private float radius;
		private float localAngle;
		private Action<int> switchIndex;

		private void Awake()
		{
			if (!Application.isPlaying)
			{
				return;
			}

			this.transformCache = this.transform;
			this.parentTransform = this.transformCache.parent;

			Destroy(base.GetComponent<UIPanel>());
			Destroy(base.GetComponent<Rigidbody>());
			this.widget = base.GetComponentInChildren<UIWidget>();

			FindObjectOfType<ElementSpawner>().RegisterElement(out this.spawnerData);

			this.id = this.spawnerData.rootName;
			this.spawnerData.isAppliedToSpawner = true;

			UILocalize localizeLabel = base.gameObject.GetComponentInChildren<UILocalize>();
			if (localizeLabel != null)
			{
				localizeLabel.key = this.spawnerData.columnType.ToString().ToLower();
				localizeLabel.Localize();
				UILabel label = localizeLabel.GetComponent<UILabel>();
				if (label)
				{
					label.ParentHasChanged();
				}
			}
			else
			{
				Utilities.Log.Error("CarouselElement: Awake: Could not find UILabel.");
			}
		}
		private void FinishedIntro()
		{
			this.spawnerData.finishedIntro = true;
		}
		private void Rotate(float parentAngle)
		{
			if (parentTransform == null)
			{
				return;
			}

			// The shared parent angle plus this entry's fixed offset gives the entry's place on
			// the ring, in degrees.
			float localAngle = parentAngle + this.localAngle;
			float cos = Mathf.Cos(localAngle * Mathf.Deg2Rad);

			Vector3 position = this.parentTransform.localPosition;
			position.x = cos * radius;
			this.parentTransform.localPosition = position;

			// For example, at a combined angle of 90° the cosine is 0, so x is 0 and alpha and
			// scale are 1. At 0° or 180° the cosine is ±1, so x is ±radius and the entry fades and
			// shrinks to nothing.
			float percent = 1.0f - Mathf.Abs(cos);
			this.widget.alpha = percent > 0.0f ? percent : 0.0f;
			this.transformCache.localScale = Vector3.one * percent;
		}
		private void OnClick()
		{
			this.switchIndex(this.index);
		}

		public void Init(int index, float radius, float localAngle, Action<int> switchIndex, out Action<float> rotateMethod)
		{
			this.index = index;
			this.radius = radius;
			this.localAngle = localAngle;
			this.switchIndex = switchIndex;
			rotateMethod = this.Rotate;
		}
	}
}

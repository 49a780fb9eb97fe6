/*
 * Turns a ring of carousel elements around a circle by a single angle, driven by horizontal drags
 * and by snapping to element indices. DoFindElements gathers and sets up the elements and wires
 * each one into rotateChildrenEvent. Every change to angle is clamped and then pushed to the
 * elements and to outside listeners. A drag locks to one axis on its first movement, and on
 * release ChaseAngle springs the angle to the nearest step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UI.AppMenu.Carousel
{
	public class Rotator : MonoBehaviour
	{
		/// <summary>
		/// Empty delegates let these events be invoked without null checks.
		/// </summary>
		private event Action<float> rotateChildrenEvent = delegate
		{
		};

		private event Action<float> externalRotateEvent = delegate
		{
		};

		private event Action<bool> horizontalScrollEventInternal = delegate
		{
		};

		public event Action<float> rotateEvent
		{
			add
			{
				// Removing first keeps a handler from being added twice. The add then calls every
				// subscriber, the new one included, with the current angle.
				externalRotateEvent -= value;
				externalRotateEvent += value;
				externalRotateEvent(currentAngle);
			}
			remove
			{
				externalRotateEvent -= value;
			}
		}

		public event Action<bool> horizontalScrollEvent
		{
			add
			{
				horizontalScrollEventInternal -= value;
				horizontalScrollEventInternal += value;
			}
			remove
			{
				horizontalScrollEventInternal -= value;
			}
		}

		[SerializeField]
		private float radius = 640f;
		[SerializeField]
		private float _degreeStep = 25f;
		private int fingerIndex = -1;
		/// <summary>
		/// Element i sits at angle -i * step, so the angle runs from maxAngle - halfStep to
		/// halfStep. With step 25 and four elements, that is -87.5 to 12.5.
		/// </summary>
		private float maxAngle;
		/// <summary>
		/// Null until a drag's first movement locks it to horizontal or vertical.
		/// </summary>
		private bool? horizontal;
		private float widgetScale;
		private float halfStep;
		private float currentAngle;
		[NonSerialized]
		public bool preventDrag;
		private readonly HashSet<GameObject> gestureGos = new HashSet<GameObject>();

		public float degreeStep
		{
			get
			{
				return _degreeStep;
			}
		}

		private float angle
		{
			get
			{
				return currentAngle;
			}
			set
			{
				currentAngle = Mathf.Clamp(value, maxAngle - halfStep, halfStep);
				rotateChildrenEvent(currentAngle);
				externalRotateEvent(currentAngle);
			}
		}

		public void FindElements()
		{
			// Defers the scan with a zero-delay Invoke and queues at most one, so many
			// registrations in one frame cause a single rescan.
			if (!IsInvoking("DoFindElements"))
			{
				Invoke("DoFindElements", 0f);
			}
		}

		public void SwitchToIndex(int newIndex)
		{
			if (!preventDrag)
			{
				StopCoroutine("ChaseAngle");
				StartCoroutine("ChaseAngle", newIndex * -_degreeStep);
			}
		}

		public bool CurrentRotationIsAtRest()
		{
			// True only at an exact multiple of the step, which ChaseAngle reaches by snapping.
			return currentAngle % _degreeStep == 0f;
		}

		private void Start()
		{
			UIWidget widget = transform.parent.gameObject.GetComponentInChildren<UIWidget>(true);
			// Converts drag distance to degrees: a widget 1280 wide with radius 640 gives 1 degree
			// per unit.
			widgetScale = widget.width / (radius * 2f);
		}

		private void DoFindElements()
		{
			rotateChildrenEvent = delegate
			{
			};
			IRotatorElement[] elements = gameObject.GetInterfacesInChildren<IRotatorElement>();
			// Sorted by id, so the index and base angle each element gets follow id order.
			Array.Sort(elements, (IRotatorElement a, IRotatorElement b) => a.id.CompareTo(b.id));
			maxAngle = (elements.Length - 1) * -_degreeStep;
			halfStep = _degreeStep * 0.5f;
			for (int i = 0; i < elements.Length; i++)
			{
				Action<float> rotateChild;
				elements[i].Init(i, radius, i * _degreeStep - 90f, SwitchToIndex, out rotateChild);
				rotateChildrenEvent += rotateChild;
			}
			rotateChildrenEvent(currentAngle);
			gestureGos.Clear();
			// Colliders under the parent mark where a drag may start.
			foreach (Collider collider in transform.parent.GetComponentsInChildren<Collider>(true))
			{
				gestureGos.Add(collider.gameObject);
			}
		}

		private void OnDrag(DragGesture gesture)
		{
			if (preventDrag)
			{
				return;
			}
			FingerGestures.Finger finger = gesture.Fingers[0];
			if (gesture.Phase == ContinuousGesturePhase.Started)
			{
				// A drag is tracked only if it starts on one of the gathered objects.
				if (gestureGos.Contains(gesture.Selection))
				{
					fingerIndex = finger.Index;
				}
			}
			else if (fingerIndex == finger.Index)
			{
				if (gesture.Phase == ContinuousGesturePhase.Updated)
				{
					if (gesture.DeltaMove.x != 0f || gesture.DeltaMove.y != 0f)
					{
						StopCoroutine("ChaseAngle");
						// The first nonzero movement fixes the axis, and only horizontal drags
						// turn the ring.
						if (!horizontal.HasValue)
						{
							horizontal = Mathf.Abs(gesture.DeltaMove.x) > Mathf.Abs(gesture.DeltaMove.y);
							if (horizontal.Value)
							{
								horizontalScrollEventInternal(true);
							}
						}
						if (horizontal.Value)
						{
							angle += widgetScale * gesture.DeltaMove.x;
						}
					}
				}
				else if (gesture.Phase == ContinuousGesturePhase.Ended)
				{
					// A vertical drag that ends at rest only resets the tracking; anything else
					// snaps to a step.
					if (!(horizontal.HasValue && horizontal.Value) && CurrentRotationIsAtRest())
					{
						fingerIndex = -1;
						horizontal = null;
					}
					else
					{
						UpdateEndAngle();
					}
				}
			}
		}

		private void UpdateEndAngle()
		{
			// C# % keeps the sign of angle, so the two candidate stops bracket it, bounded by
			// maxAngle and 0. For angle -37 with step 25: remainder is -12, upperStop is -25 and
			// lowerStop is -50; -12 < -13 is false, so it chases -25, the nearer stop.
			float remainder = angle % _degreeStep;
			float upperStop = Mathf.Max(angle - remainder, maxAngle);
			float lowerStop = Mathf.Min(angle - _degreeStep - remainder, 0f);
			StopCoroutine("ChaseAngle");
			StartCoroutine("ChaseAngle", (angle - upperStop < lowerStop - angle) ? lowerStop : upperStop);
			fingerIndex = -1;
			horizontal = null;
		}

		private IEnumerator ChaseAngle(float toAngle)
		{
			// Springs toward the target each frame and snaps once within 0.5 degrees, then reports
			// the scroll as finished.
			while (angle != toAngle)
			{
				float newAngle = NGUIMath.SpringLerp(angle, toAngle, 10f, Time.deltaTime);
				if (Mathf.Abs(toAngle - newAngle) < 0.5f)
				{
					newAngle = toAngle;
				}
				angle = newAngle;
				yield return new WaitForEndOfFrame();
			}
			horizontalScrollEventInternal(false);
		}
	}
}

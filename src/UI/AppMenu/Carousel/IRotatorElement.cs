using System;

namespace UI.AppMenu.Carousel
{
	/// <summary>
	/// An element placed on the carousel arc; id orders the elements, and Init hands back the
	/// method that turns the element with the carousel.
	/// </summary>
	public interface IRotatorElement
	{
		string id { get; }

		void Init(int index, float radius, float localAngle, Action<int> switchIndex, out Action<float> rotateMethod);
	}
}

/*
 * Keeps one static stack of views. Push and Pop change the stack and at once run a Forward or Back
 * transition to the new top, using the default element root.
 */
using UnityEngine;
using System.Collections.Generic;

internal class ViewStack
{
	private static readonly Stack<View> view_stack = new Stack<View>();

	public static View Peek()
	{
		return view_stack.Count > 0 ? view_stack.Peek() : null;
	}

	public static void Push(View view)
	{
		view_stack.Push(view);

		ViewTransition transition = ViewTransition.Prepare(view, ViewTransition.Intent.Forward);
		transition.Begin();
		transition.Play();
	}

	public static void Pop()
	{
		if(view_stack.Count > 0) { view_stack.Pop(); }
		View view = Peek();

		// Popping the last view passes null, so the transition only plays out the current
		// elements.
		ViewTransition transition = ViewTransition.Prepare(view, ViewTransition.Intent.Back);
		transition.Begin();
		transition.Play();
	}
}

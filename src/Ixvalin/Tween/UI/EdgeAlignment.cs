/*
 * Obsolete list of 17 alignments named as one edge On another, pairing center, top, bottom, left
 * and right.
 */
using System;
using UnityEngine;

namespace Ixvalin.Tween.UI
{
	[Obsolete]
	public enum EdgeAlignment
	{
		CenterOnCenter,
		CenterOnTop,
		CenterOnBottom,
		CenterOnLeft,
		CenterOnRight,
		TopOnCenter,
		TopOnTop,
		TopOnBottom,
		BottomOnCenter,
		BottomOnTop,
		BottomOnBottom,
		LeftOnCenter,
		LeftOnLeft,
		LeftOnRight,
		RightOnCenter,
		RightOnLeft,
		RightOnRight
	}
}

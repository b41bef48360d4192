/*
 * Places a scroll bar next to a scroll view according to the chosen style. The bar is matched to
 * the view's length, given a fixed thickness, and set apart from the view's edge by the spacing.
 * Custom leaves the bar where it is.
 */
using UnityEngine;

namespace mitevex
{
	public class ucList : ucBase
	{
		public ucScrollView mScrollView;
		public ucScrollBar mScrollBar;
		public Style mStyle = Style.Custom;
		public int mScrollBarSize = 30;
		public int mSpacing = 5;

		public enum Style
		{
			Custom = 0,
			Horizontal_Bottom = 1,
			Horizontal_Top = 2,
			Vertical_Right = 3,
			Vertical_Left = 4
		}

		/// <summary>
		/// Changing spacing has no effect until updateScrollBarByStyle runs again.
		/// </summary>
		public int spacing 
		{ 
			get 
			{
				return mSpacing;
			} 
			set
			{
				if(mSpacing != value)
				{
					mSpacing = value;
				}
			}
		}

		[ContextMenu("Execute")]
		public void updateScrollBarByStyle()
		{
			// Either control that is not yet awake gets Awake called here, so its size and
			// position accessors can be used, for example from the context menu.
			if(!mScrollView.isAwaked)
			{
				mScrollView.Awake();
			}
			if(!mScrollBar.isAwaked)
			{
				mScrollBar.Awake();
			}
			switch(mStyle)
			{
				case Style.Horizontal_Bottom:
					mScrollBar.w = mScrollView.w;
					// The bar's height is set before the y formula reads it back. Width works the
					// same way in the vertical cases.
					mScrollBar.h = mScrollBarSize;
					mScrollBar.x = mScrollView.x;
					// Positions use centres: half the view height plus half the bar height plus
					// spacing; e.g. view y 0, h 200, bar 30, spacing 5 gives y -120.
					mScrollBar.y = mScrollView.y - mScrollView.h/2 - mScrollBar.h/2 - mSpacing;
					break;
				case Style.Horizontal_Top:
					mScrollBar.w = mScrollView.w;
					mScrollBar.h = mScrollBarSize;
					mScrollBar.x = mScrollView.x;
					// This mirrors the bottom case: view y 0 and h 200 give bar y 120.
					mScrollBar.y = mScrollView.y + mScrollView.h/2 + mScrollBar.h/2 + mSpacing;
					break;
				case Style.Vertical_Right:
					mScrollBar.w = mScrollBarSize;
					mScrollBar.h = mScrollView.h;
					// Same rule horizontally: view x 0, w 300 gives bar x 150+15+5 = 170.
					mScrollBar.x = mScrollView.x + mScrollView.w/2 + mScrollBar.w/2 + mSpacing;
					mScrollBar.y = mScrollView.y;
					break;
				case Style.Vertical_Left:
					mScrollBar.w = mScrollBarSize;
					mScrollBar.h = mScrollView.h;
					// The mirror of the right-hand case: view x 0 and w 300 give bar x -170.
					mScrollBar.x = mScrollView.x - mScrollView.w/2 - mScrollBar.w/2 - mSpacing;
					mScrollBar.y = mScrollView.y;
					break;
			}
		}
	}
}

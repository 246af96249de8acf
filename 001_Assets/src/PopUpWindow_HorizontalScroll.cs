/// <summary>
/// Shared static helpers for pop-ups that show a row of cards in a horizontally scrolling list. A
/// subclass opens its window by calling Display_Start, builds the contents (typically with
/// CreateHorizoltalListContainer and CreateCardButton), adds the window to the UI tree and then
/// calls Display_End. Display_End sizes the window and records it in currentWindow, so the next
/// Display_Start can close it first. Display_Start also sets a one-shot flag, so
/// AddFadeInCardsEffect staggers the cards' fade-in only once per showing. Because these fields are
/// static in a generic class, each type argument T has its own copy, which every subclass using the
/// same T shares.
/// </summary>
public class PopUpWindow_HorizontalScroll<T>
{
	protected static bool doAlphaFadeInEffect;
	
	protected static Priralin.UIControl_Container currentWindow;
	
	/// <summary>
	/// Created on first use by CreateCardButton and reused for every later card.
	/// </summary>
	private static Priralin.UIControlVisitorDel.VisitDelegate hiddenControlRemover;
	
	protected static void Display_Start()
	{
		// Only one window of this kind is kept: an earlier one is told to animate closed and is
		// forgotten before the new one is built.
		if(PopUpWindow_HorizontalScroll<T>.currentWindow != null)
		{
			PopUpWindow_HorizontalScroll<T>.currentWindow.FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation(true);
			PopUpWindow_HorizontalScroll<T>.currentWindow = null;
		}
		PopUpWindow_HorizontalScroll<T>.doAlphaFadeInEffect = true;
	}
	
	protected static void Display_End(Priralin.UIControl_Container window, int heightSS )
	{
		// The closer area is 20 screen-size percent taller than the requested height; BossSelect
		// passes 65, which gives "100%sw,85%ss".
		window.FindControl<Priralin.UIControl_Container>("popUpCloser", true).MakeInfoUnique().size = "100%sw," + (heightSS+20) + "%ss";
		// The top bar is optional, so its width is set only when the window has one.
		if(window.FindControl<Priralin.UIControl_Container>("topBar", true) != null)
		{
			window.FindControl<Priralin.UIControl_Container>("topBar", true).MakeInfoUnique().width = "100%ss";
		}

		PopupWindows.SetPopUpWindowSize(window, 80, 80, 0);
		window.Realign();
		PopUpWindow_HorizontalScroll<T>.currentWindow = window;
		UIHandler_PopUpCloser closer = PopUpWindow_HorizontalScroll<T>.currentWindow.FindHandler<UIHandler_PopUpCloser>();
		// Cancelling the window clears the static reference, so the next Display_Start finds
		// nothing to close.
		closer.onCancelDelegate += () =>
		{
			PopUpWindow_HorizontalScroll<T>.currentWindow = null;
		};
	}
	
	protected static Priralin.UIControl_Container CreateHorizoltalListContainer(bool startLeftAligned)
	{
		Priralin.UIControl_Container listContainer = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>("horizontal_scrolling_list");
		listContainer.MakeInfoUnique().width = "100%sw";
		// A left-aligned start turns fitChildren off on the inner grid; passing false turns it on.
		listContainer.FindControl<Priralin.UIControl_Grid>(true).MakeInfoUnique().fitChildren = !startLeftAligned;
		return listContainer;
	}
	
	public static void AddFadeInCardsEffect(Priralin.UIControl_Container c)
	{
		// The flag is cleared at the end even when no grid is found, so the effect is applied at
		// most once per Display_Start.
		if(PopUpWindow_HorizontalScroll<T>.doAlphaFadeInEffect)
		{
			Priralin.UIControl_Grid listGrid = c.FindControl<Priralin.UIControl_Grid>("horizontal_list_grid", true);
			if(listGrid != null)
			{
				int cardOrder = 0;
				for(int i = 0; i < listGrid.ChildCount(); i++)
				{
					Priralin.UIControl_DrawCall cardDrawCall = (listGrid.GetChildByIndex(i) as Priralin.UIControl_Container).FindControl<Priralin.UIControl_DrawCall>(true);
					if(cardDrawCall != null)
					{
						// cardOrder counts only children that contain a draw call, so the third
						// such card gets a fade delay of 0.15 and a highlight countdown of
						// 0.08*3+0.2 = 0.44.
						cardOrder++;
						cardDrawCall.AddHandler(new UIHandler_AlphaFadeIn());
						cardDrawCall.FindHandler<UIHandler_AlphaFadeIn>().delay = (float)cardOrder * 0.05f;
						UIHandler_HighlightWhenButtonPressed highlighter = cardDrawCall.FindHandler<UIHandler_HighlightWhenButtonPressed>();
						if(highlighter != null)
						{
							highlighter.interpolationCountdown = (float)cardOrder * 0.08f + 0.2f;
						}
					}
				}
			}
			PopUpWindow_HorizontalScroll<T>.doAlphaFadeInEffect = false;
		}
	}
	
	protected static void SetupButtonDimensions(Priralin.UIControl_Container button)
	{
		if(button != null)
		{
			button.MakeInfoUnique();
			button.info.align = string.Empty;
			button.info.zOffsetId = string.Empty;
			button.info.zOffset = -1f;
			// Fade-in handlers from the card template are stripped here; AddFadeInCardsEffect adds
			// fresh, staggered ones once the cards are in the grid.
			button.RemoveHandlersOfTypeRecursively<UIHandler_AlphaFadeIn>();
		}
	}
	
	public static void AddHandlerToInfoButton(Priralin.UIControl_Container button, UIButtonClickHandler_Delegate.OnClickHandlerDelegate action)
	{
		Priralin.UIControl_Container infoButtonContainer = button.FindControl<Priralin.UIControl_Container>("info_button", true);
		if(infoButtonContainer != null)
		{
			Priralin.UIControl_Button infoButton = infoButtonContainer.FindControl<Priralin.UIControl_Button>(true);
			if(infoButton != null)
			{
				// A button without an info_button child, or without a button inside it, gets no
				// handler, and the click does nothing when action is null.
				infoButton.AddHandler(null, delegate(Priralin.UIControl owner)
				{
					if(action != null)
					{
						action();
					}
				}, null);
			}
		}
	}
	
	protected static void SetupButtonScaler(Priralin.UIControl_Container button)
	{
		if(button != null)
		{
			// Only the two press scales are changed, and only when the card's button has a scaler
			// handler.
			UIHandler_ButtonScaler scaler = button.FindControl<Priralin.UIControl_Button>(true).FindHandler<UIHandler_ButtonScaler>();
			if(scaler != null)
			{
				scaler.smallScale = 0.950f;
				scaler.largeScale = 1.025f;
			}
		}
	}
	
	public static Priralin.UIControl_Container CreateCardButton(string templateToUse, string textTitle, string textTopRight, string textPrice, string textBottom, string currencyIconId, Priralin.UIControl_Container iconDrawCall, Priralin.UIControlHandler handlerToAdd, bool alignIconToBottom = true)
	{
		
		Priralin.UIControl_Container card = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>(templateToUse);
		if(PopUpWindow_HorizontalScroll<T>.hiddenControlRemover == null)
		{
			// Removes each invisible control from the card and returns STOP there; a control
			// without info also returns STOP.
			PopUpWindow_HorizontalScroll<T>.hiddenControlRemover = new Priralin.UIControlVisitorDel.VisitDelegate((c, depth) =>
			{
				if (c == null || c.info == null)
				{
					return Priralin.VisitResult.STOP;
				}
				if (!c.info.visible)
				{
					c.RemoveFromTree();
					return Priralin.VisitResult.STOP;
				}
				return Priralin.VisitResult.CONTINUE;
			} );
		}
		card.Accept(PopUpWindow_HorizontalScroll<T>.hiddenControlRemover);
		// SetLabelText skips missing labels, but text_topleft must exist because its result is
		// used directly.
		PopUpWindow_HorizontalScroll<T>.SetLabelText(card, "text_title", textTitle);
		PopUpWindow_HorizontalScroll<T>.SetLabelText(card, "text_topright", textTopRight);
		PopUpWindow_HorizontalScroll<T>.SetLabelText(card, "text_bottom", textBottom);
		PopUpWindow_HorizontalScroll<T>.SetLabelText(card, "text_price", textPrice);
		card.FindControl<Priralin.UIControl_Label>("text_topleft", true).visible = false;
		card.Accept(delegate(Priralin.UIControl c, int level)
		{
			// At the currency_icon sprite, a null or empty currencyIconId hides it; otherwise the
			// sprite is switched to that id.
			if(c != null && c.id == "currency_icon" && c is Priralin.UIControl_Sprite)
			{
				if(currencyIconId == null || currencyIconId.Length == 0)
				{
					c.visible = false;
				}
				else
				{
					c.MakeInfoUnique().spriteId = currencyIconId;
				}
				return Priralin.VisitResult.STOP;
			}
			return Priralin.VisitResult.CONTINUE;
		});
		if(handlerToAdd != null)
		{
			card.FindControl<Priralin.UIControl_Button>(true).AddHandler(handlerToAdd);
		}
		if(iconDrawCall != null)
		{
			if(alignIconToBottom)
			{
				iconDrawCall.MakeInfoUnique().align = "bottom";
			}
			// The icon is added to the icon_container child and is bottom-aligned unless
			// alignIconToBottom is false.
			card.FindControl<Priralin.UIControl_Container>("icon_container", true).Add<Priralin.UIControl_Container>(iconDrawCall, true);
		}
		return card;
	}
	
	public static void SetLabelText(Priralin.UIControl_Container container, string labelControlId, string text)
	{
		Priralin.UIControl_Label label = container.FindControl<Priralin.UIControl_Label>(labelControlId, true);
		if(label != null)
		{
			// The text is written both to the info and to the live label; an id with no matching
			// label is ignored.
			label.MakeInfoUnique().text = text;
			label.text = text;
		}
	}
}

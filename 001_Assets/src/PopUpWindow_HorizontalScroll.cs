public class PopUpWindow_HorizontalScroll<T>
{
	protected static bool doAlphaFadeInEffect;
	
	protected static Priralin.UIControl_Container currentWindow;
	
	private static Priralin.UIControlVisitorDel.VisitDelegate hiddenControlRemover;
	
	protected static void Display_Start()
	{
		if(PopUpWindow_HorizontalScroll<T>.currentWindow != null)
		{
			PopUpWindow_HorizontalScroll<T>.currentWindow.FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation(true);
			PopUpWindow_HorizontalScroll<T>.currentWindow = null;
		}
		PopUpWindow_HorizontalScroll<T>.doAlphaFadeInEffect = true;
	}
	
	protected static void Display_End(Priralin.UIControl_Container window, int heightSS )
	{
		window.FindControl<Priralin.UIControl_Container>("popUpCloser", true).MakeInfoUnique().size = "100%sw," + (heightSS+20) + "%ss";
		if(window.FindControl<Priralin.UIControl_Container>("topBar", true) != null)
		{
			window.FindControl<Priralin.UIControl_Container>("topBar", true).MakeInfoUnique().width = "100%ss";
		}

		PopupWindows.SetPopUpWindowSize(window, 80, 80, 0);
		window.Realign();
		PopUpWindow_HorizontalScroll<T>.currentWindow = window;
		UIHandler_PopUpCloser closer = PopUpWindow_HorizontalScroll<T>.currentWindow.FindHandler<UIHandler_PopUpCloser>();
		closer.onCancelDelegate += () =>
		{
			PopUpWindow_HorizontalScroll<T>.currentWindow = null;
		};
	}
	
	protected static Priralin.UIControl_Container CreateHorizoltalListContainer(bool startLeftAligned)
	{
		Priralin.UIControl_Container uiControl_Container = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>("horizontal_scrolling_list");
		uiControl_Container.MakeInfoUnique().width = "100%sw";
		uiControl_Container.FindControl<Priralin.UIControl_Grid>(true).MakeInfoUnique().fitChildren = !startLeftAligned;
		return uiControl_Container;
	}
	
	public static void AddFadeInCardsEffect(Priralin.UIControl_Container c)
	{
		if(PopUpWindow_HorizontalScroll<T>.doAlphaFadeInEffect)
		{
			Priralin.UIControl_Grid uiControl_Grid = c.FindControl<Priralin.UIControl_Grid>("horizontal_list_grid", true);
			if(uiControl_Grid != null)
			{
				int num = 0;
				for(int i = 0; i < uiControl_Grid.ChildCount(); i++)
				{
					Priralin.UIControl_DrawCall uiControl_DrawCall = (uiControl_Grid.GetChildByIndex(i) as Priralin.UIControl_Container).FindControl<Priralin.UIControl_DrawCall>(true);
					if(uiControl_DrawCall != null)
					{
						num++;
						uiControl_DrawCall.AddHandler(new UIHandler_AlphaFadeIn());
						uiControl_DrawCall.FindHandler<UIHandler_AlphaFadeIn>().delay = (float)num * 0.05f;
						UIHandler_HighlightWhenButtonPressed uIHandler_HighlightWhenButtonPressed = uiControl_DrawCall.FindHandler<UIHandler_HighlightWhenButtonPressed>();
						if(uIHandler_HighlightWhenButtonPressed != null)
						{
							uIHandler_HighlightWhenButtonPressed.interpolationCountdown = (float)num * 0.08f + 0.2f;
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
			button.RemoveHandlersOfTypeRecursively<UIHandler_AlphaFadeIn>();
		}
	}
	
	public static void AddHandlerToInfoButton(Priralin.UIControl_Container button, UIButtonClickHandler_Delegate.OnClickHandlerDelegate action)
	{
		Priralin.UIControl_Container uiControl_Container = button.FindControl<Priralin.UIControl_Container>("info_button", true);
		if(uiControl_Container != null)
		{
			Priralin.UIControl_Button uiControl_Button = uiControl_Container.FindControl<Priralin.UIControl_Button>(true);
			if(uiControl_Button != null)
			{
				uiControl_Button.AddHandler(null, delegate(Priralin.UIControl owner)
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
			UIHandler_ButtonScaler uIHandler_ButtonScaler = button.FindControl<Priralin.UIControl_Button>(true).FindHandler<UIHandler_ButtonScaler>();
			if(uIHandler_ButtonScaler != null)
			{
				uIHandler_ButtonScaler.smallScale = 0.950f;
				uIHandler_ButtonScaler.largeScale = 1.025f;
			}
		}
	}
	
	public static Priralin.UIControl_Container CreateCardButton(string templateToUse, string textTitle, string textTopRight, string textPrice, string textBottom, string currencyIconId, Priralin.UIControl_Container iconDrawCall, Priralin.UIControlHandler handlerToAdd, bool alignIconToBottom = true)
	{
		
		Priralin.UIControl_Container uiControl_Container = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>(templateToUse);
		if(PopUpWindow_HorizontalScroll<T>.hiddenControlRemover == null)
		{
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
		uiControl_Container.Accept(PopUpWindow_HorizontalScroll<T>.hiddenControlRemover);
		PopUpWindow_HorizontalScroll<T>.SetLabelText(uiControl_Container, "text_title", textTitle);
		PopUpWindow_HorizontalScroll<T>.SetLabelText(uiControl_Container, "text_topright", textTopRight);
		PopUpWindow_HorizontalScroll<T>.SetLabelText(uiControl_Container, "text_bottom", textBottom);
		PopUpWindow_HorizontalScroll<T>.SetLabelText(uiControl_Container, "text_price", textPrice);
		uiControl_Container.FindControl<Priralin.UIControl_Label>("text_topleft", true).visible = false;
		uiControl_Container.Accept(delegate(Priralin.UIControl c, int level)
		{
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
			uiControl_Container.FindControl<Priralin.UIControl_Button>(true).AddHandler(handlerToAdd);
		}
		if(iconDrawCall != null)
		{
			if(alignIconToBottom)
			{
				iconDrawCall.MakeInfoUnique().align = "bottom";
			}
			uiControl_Container.FindControl<Priralin.UIControl_Container>("icon_container", true).Add<Priralin.UIControl_Container>(iconDrawCall, true);
		}
		return uiControl_Container;
	}
	
	public static void SetLabelText(Priralin.UIControl_Container container, string labelControlId, string text)
	{
		Priralin.UIControl_Label uiControl_Label = container.FindControl<Priralin.UIControl_Label>(labelControlId, true);
		if(uiControl_Label != null)
		{
			uiControl_Label.MakeInfoUnique().text = text;
			uiControl_Label.text = text;
		}
	}
}

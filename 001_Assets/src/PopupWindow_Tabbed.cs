/*
 * Builds a popup window with a top bar and puts one button per non-null tab into its "topBarGrid",
 * with a separator after each button that is not at the last array index. A button's click empties
 * the window's "popUpContents" container and fills it with contents newly created by that tab, so
 * they are rebuilt on every click. Display builds the same window and adds it to Game.uiDrawCall.
 */
using System;
using Priralin;


/// <summary>
/// UI Extension
/// 
/// Pop-up window with a row of tabs at the top. Clicking a tab replaces the contents
/// container of the window with the contents created by that tab.
/// </summary>
public static class PopupWindow_Tabbed
{
    public static UIControl_Container CreateTabbedPopUpWindow(String title, params PopUpTabI[] tabs)
    {
        UIControl_Container popUp = PopupWindows.CreateWindowWithTopBar(title);

        for(int i = 0; (tabs != null) && (i < tabs.Length); i++)
        {
            PopUpTabI pt = tabs[i];
            if(pt == null)
                continue;

            UIControl_Container button = UISystem.CreateControl<UIControl_Container>("tabButton");
            button.FindControl<UIControl_Button>(true).MakeInfoUnique().id = pt.GetControlId();
            // The width divides by the whole array length, null entries included, so with 4
            // entries each button gets "25%,100%".
            button.MakeInfoUnique().size = (100f / tabs.Length) + "%,100%";
            button.SetTextInChildLabels(pt.GetTitle());
            button.FindHandler<UIHandler_Tab>().clickCallback = delegate()
            {
                // The container is looked up when the tab is clicked, not when the window is
                // built. If the window has no "popUpContents", the click does nothing.
                UIControl_Container contents = popUp.FindControl<UIControl_Container>("popUpContents", true);
                if (contents != null)
                {
                    contents.RemoveAll ();
                    contents.Add (pt.CreateContents(), true);
                }
            };

            button.FindHandler<UIHandler_Tab>().enabledByDefault = pt.EnabledByDefault();

            popUp.FindControl<UIControl_Grid>("topBarGrid", true).Add(button, true);
            if(i < tabs.Length - 1)
                popUp.FindControl<UIControl_Grid>("topBarGrid", true).Add(UISystem.CreateControl("tab_separator"), true);
        }
        
        return popUp;
    }

    public static UIControl_Container Display(string title, params PopUpTabI[] tabs)
    {
        UIControl_Container popUp = CreateTabbedPopUpWindow(title, tabs);

        Game.uiDrawCall.Add(popUp, true);

        return popUp;
    }

}

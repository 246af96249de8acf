using System;
using UnityEngine;
using Priralin;


/// <summary>
/// UI Extension
/// 
/// Implementation of PopUpTabI that's agnostic to the implementation of the popup window contents.
/// The contents of the tab are created on demand by the supplied CreateContentsFunc.
/// </summary>
public class PopUpTab : PopUpTabI
{
	private PopUpTab.CreateContentsFunc createContents;
	private string tabTitle;
	private string sizeString;
	private bool enabledByDefault;
	private string controlId;

	/// <summary>
	/// The private constructor forces callers through Create, which validates the arguments.
	/// </summary>
	private PopUpTab(){}

	public static PopUpTab Create(String tabTitle, CreateContentsFunc createContents, String sizeString = "20%ss, 100%", 
		bool enabledByDefault = true, String controlId = null)
	{
		// Missing title, factory or size string yields null rather than a tab. A null controlId is
		// allowed and is applied to the tab button as is.
		if(createContents == null || tabTitle == null || sizeString == null)
		{
			DEDebug.LogError("PopUpTab.Create - invalid params");
			return null;
		}

		PopUpTab tab = new PopUpTab();
		tab.controlId = controlId;
		tab.createContents = createContents;
		tab.tabTitle = tabTitle;
		tab.sizeString = sizeString;
		tab.enabledByDefault = enabledByDefault;

		return tab;
	}

	public UIControl_Container CreateContents()
	{
		// The factory runs on every call, so each tab click rebuilds the contents.
		return this.createContents();
	}

	public String GetTitle()
	{
		return this.tabTitle;
	}

	public String GetControlId()
	{
		return this.controlId;
	}

	public String GetTabSizeString()
	{
		return this.sizeString;
	}

	public Boolean EnabledByDefault()
	{
		return this.enabledByDefault;
	}
	
	public delegate UIControl_Container CreateContentsFunc();
}

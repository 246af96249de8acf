using System;
using Priralin;
using UnityEngine;

/// <summary>
/// Must sit on a UIControl_Button with a child label named "input". Init is retried from Update for
/// as long as the label is null.
/// </summary>
public class UIHandler_TextInput : UIControlHandler
{
	private bool openRequest;
	
	private UIControl_Label label;
	
	public delegate void InputCompleteDelegate(string inputText);
	public InputCompleteDelegate inputCompleteCallback;

	public int maxLength = 20;

	private TouchScreenKeyboard keyboard = null;
	private bool hideOnNextFrame;

	private void Init()
	{
		UIControl_Button b = this.owner as UIControl_Button;

		if(b == null)
		{
			Debug.LogError("UIHandler_TextInput must be attached to a button");
			return;
		}

		label = b.FindControl<UIControl_Label>("input");
		if(label == null)
		{
			Debug.LogError("UIHandler_TextInput - label not found");
		}

		hideOnNextFrame = false;

		keyboard = null;

		// The "auto_open" metadata opens the keyboard on the first update.
		if(owner.info.metadata!=null && owner.info.metadata.Contains("auto_open"))
		{
			openRequest = true;
		}
	}

	public void BringUpKeyboard()
	{
		openRequest = true;
	}
	
	private string StripSpecialCharacters(string s)
	{
		if(s==null)
			return null;

		return s.Replace("\n",string.Empty).Replace("\r",string.Empty).Replace("\t",string.Empty).Replace("\\",string.Empty).Replace("\0",string.Empty).Replace("\f",string.Empty).Replace("\v",string.Empty).Replace("{",string.Empty).Replace("{",string.Empty);
		//     	    Replaces any substring of our sub-string with another substring 
	//							Backslash \
	//                          Control character New Line LF U + 000A
	//                          Control character Carriage return CR U + 000D
	//                          Control character axis. HT U + 0009
	//                          Control character null U + 0000
	//                          Control character vertical movement FF U + 000C
	//                          Control character Vertical Tab VT U + 000b
	//							'{' character.                            (the backslash is just a C# escape char)
	}

	public override bool Update()
	{
		if( label == null)
		{
			Init();
		}

		// Set by a mouse-up while typing. The callback receives the final text one frame later,
		// then the keyboard is closed. The label is not refreshed on this path.
		if(hideOnNextFrame)
		{
			if(keyboard!=null && inputCompleteCallback != null)
			{
				inputCompleteCallback(keyboard.text);
			}
			HideKeyboard();
			hideOnNextFrame = false;
			return base.Update();
		}

		if(keyboard!=null)
		{
			Update_DeviceKeyboard();
		}

		// Opening is deferred to Update because OnClick reads label.text, which Init fills in.
		if(openRequest)
		{
			OnClick();
			openRequest = false;
		}

		return base.Update();
	}

	private void Update_DeviceKeyboard()
	{
		// The callback runs once here, and dropping the keyboard stops it from firing again.
		if(keyboard.done || keyboard.active == false)
		{
			if(inputCompleteCallback != null)
			{
				inputCompleteCallback(keyboard.text);
			}

			if(label != null)
			{
				label.text = keyboard.text;
			}
			keyboard = null;
		}
		else
		{
			// Truncation runs before stripping. With maxLength 20, 22 characters that include two
			// tabs become 20 and then 18.
			if(keyboard.text != null && keyboard.text.Length>maxLength) 
			{
				keyboard.text = keyboard.text.Substring(0,maxLength);
			}
		
			string s = StripSpecialCharacters(keyboard.text);
			if(s!=keyboard.text) keyboard.text = s;

			if(Input.GetMouseButtonUp(0)) //  Desktop and iPhone
			{
				hideOnNextFrame = true;
			}
			else
			{
				label.text = keyboard.text;
			}
		}
	}

	// NOTE: Not supposed to be used anymore AFAIK, but it's a nice fallback.
	private void Update_EditorKeyboard()
	{
		if(Input.inputString!=null && Input.inputString.Length>0)
		{
			string s = Input.inputString.Substring(0,1);
			
			if(s[0]==8) // backspace
			{
				if(label.text != null && label.text.Length>0)
				{
					label.text = label.text.Substring(0,label.text.Length-1);
				}
			}
			else
			{
				label.text += s;
			}
		}
		
		if(label.text != null && label.text.Length>maxLength) 
		{
			label.text = label.text.Substring(0,maxLength);
		}

		label.text = StripSpecialCharacters(label.text);
	}

	private void HideKeyboard()
	{
		if(keyboard!=null)
		{
			keyboard.active = false;
			keyboard = null;
		}
	}

	/// <summary>
	/// Closes an open keyboard so it does not outlive the control.
	/// </summary>
	public override void OnRemove()
	{
		base.OnRemove();
		HideKeyboard();
	}

	public override void OnClick()
	{
		//make sure this is not going to overlap another input (only 1 allowed)
		if(TouchScreenKeyboard.visible==false)
		{
			// Hides the native text field above the keyboard everywhere except Android.
			TouchScreenKeyboard.hideInput = Application.platform!=RuntimePlatform.Android;


			// Opens with the current label text, no autocorrection, single line, not secure, not
			// alert, and no placeholder.
			keyboard = TouchScreenKeyboard.Open(label.text,TouchScreenKeyboardType.Default,false,false,false,false,string.Empty);
		}
	}
}

using Priralin;
using System.Collections.Generic;
using UnityEngine;

// A bar of object-type buttons (with counts): a tap calls ClickHandler, dragging a button out of the bar
// calls DragOutHandler and, once released, EndDragout at the release position
public abstract class UIGroup_ObjectSelectionBar : UIGroup
{
    public delegate void ObjectButtonDelegate(DEObjectQuantity objectQuantity, UIControl_Container button);

    protected UIControl_Container container;
    protected string buttonSizeString = "85%h,100%h";
    protected Color buttonDefaultColor = Color.white;

    private DEObjectQuantity dragQuantity;
    private UIControl_Container dragButton;
    private Vector2 dragPosition;

    protected abstract Dictionary<string, DEObjectQuantity> GetAvailableObjectsList();

    protected virtual void ClickHandler(DEObjectQuantity objectQuantity, UIControl_Container button)
    {
    }

    protected virtual void DragOutHandler(DEObjectQuantity objectQuantity, UIControl_Container button)
    {
        dragQuantity = objectQuantity;
        dragButton = button;
        dragPosition = Input.mousePosition;
    }

    protected virtual void EndDragout(Vector2 screenCoordinates, DEObjectQuantity objectQuantity, UIControl_Container button)
    {
    }

    protected Vector2 GetDragOutPosition()
    {
        return dragPosition;
    }

    public bool IsDraggingOutObject()
    {
        return dragQuantity != null;
    }

    public override bool IsVisible()
    {
        return container != null;
    }

    public override void Show()
    {
        if (container != null)
            return;

        container = UISystem.CreateControl<UIControl_Container>("objectSelectionBar");
        Game.uiDrawCall.Add(container);
        Rebuild();
    }

    public override void Hide()
    {
        FadeOutAndDie(container);
        container = null;
        dragQuantity = null;
    }

    public override void Shutdown()
    {
        if (container != null)
        {
            container.RemoveFromTree();
            container = null;
        }
    }

    public override void Update()
    {
        base.Update();

        if (dragQuantity == null)
            return;

        if (Input.GetMouseButton(0))
        {
            dragPosition = Input.mousePosition;
            return;
        }

        DEObjectQuantity released = dragQuantity;
        dragQuantity = null;
        EndDragout(dragPosition, released, dragButton);
    }

    public void Rebuild()
    {
        if (container == null)
            return;

        UIControl_Grid grid = container.FindControl<UIControl_Grid>(true);
        grid.RemoveAll();

        foreach (KeyValuePair<string, DEObjectQuantity> entry in GetAvailableObjectsList())
        {
            if (entry.Value.current <= 0)
                continue;

            UIControl_Container button = CreateObjectTypeButton(entry.Value, ClickHandler, DragOutHandler);
            button.MakeInfoUnique().size = buttonSizeString;
            TintButton(button, buttonDefaultColor);
            grid.Add(button);
        }
    }

    public static UIControl_Container CreateObjectTypeButton(DEObjectQuantity objectQuantity, ObjectButtonDelegate onClick,
        ObjectButtonDelegate onDragOut, bool useClippingMaterial = false)
    {
        DEObjectDescriptor descriptor = objectQuantity.Peek();
        DEObject obj = descriptor.Instantiate();

        UIControl_Container button = CreateIconButton(UIText.Get("level") + " " + descriptor.level, "x" + objectQuantity.current,
            null, null, null, Color.white, false);
        button.MakeInfoUnique().id = descriptor.objectTypeId + "_unitSelectionBar";

        UIControl_Container icon = (obj is DEObject_Structure)
            ? PopupWindows.CreateDEObjectIconDrawCall(obj as DEObject_Structure, false)
            : PopupWindows.CreateUnitIconDrawCall(obj);
        if (icon != null)
            button.Add(icon);

        if (useClippingMaterial)
            OverrideShaders(button, "UITransparent (AlphaClip)", true, null);

        UIControl_Button b = button.FindControl<UIControl_Button>(true);
        if (onClick != null)
            b.AddHandler(new UIButtonClickHandler_Delegate(() => onClick(objectQuantity, button)));
        if (onDragOut != null)
        {
            b.MakeInfoUnique().allowedDragOutDirections = "up";
            b.AddHandler(null, null, delegate(UIControl c) { onDragOut(objectQuantity, button); });
        }

        ButtonState state = new ButtonState();
        state.quantity = objectQuantity;
        button.AddHandler(state);

        return button;
    }

    public static void ForceDisableButton(UIControl_Container button, bool disable)
    {
        button.FindHandler<ButtonState>().forceDisabled = disable;
    }

    // Keeps the count label up to date and greys the button out while none are left (or while force-disabled)
    private class ButtonState : UIControlHandler
    {
        public DEObjectQuantity quantity;
        public bool forceDisabled;

        private int shownCount;
        private bool disabled;

        public override bool Update()
        {
            UIControl_Container button = owner as UIControl_Container;

            if (shownCount != quantity.current)
            {
                shownCount = quantity.current;
                button.FindControl<UIControl_Label>("upperText", true).text = "x" + shownCount;
            }

            bool disable = forceDisabled || shownCount <= 0;
            if (disable != disabled)
            {
                disabled = disable;
                if (disable)
                    DisableButton(button, false);
                else
                    EnableButton(button);
            }

            return true;
        }
    }
}

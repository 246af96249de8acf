/*
 * Keeps a grid of queue items in step with the producer selected in PopupWindow_Train. Update
 * rebuilds through UpdateQueueControls whenever the selected producer or its queue size changes,
 * and returns false when no producer is selected. The rebuild groups consecutive entries of one
 * type into a grid item with an "x" count, creates missing items with a cancel button and unit
 * icon, and removes grid children no longer matched.
 */
using UnityEngine;
using Priralin;

public class UIHandler_TrainingQueue : UIControlHandler
{
	DEObject_UnitProducer currentProducer = null;
	int currentSize = -1;

	//flagging so that we update even if the queue size has not changed (we need that for quantity label updates)
	private bool needsUpdate = true;
	
	public UIHandler_TrainingQueue() {}
	
	public override bool Update ()
	{
		if (currentProducer != PopupWindow_Train.currentlySelectedProducer || 
			(currentProducer != null && currentProducer.trainingQueue.Size() != currentSize))
		{
			needsUpdate = true;
		}

		if (needsUpdate)
		{
			UpdateQueueControls();
			// The producer is stored after the rebuild, and a null producer returns early so its
			// queue size is never read.
			currentProducer = PopupWindow_Train.currentlySelectedProducer;
			if (currentProducer == null)
			{
				return false;
			}
			currentSize = currentProducer.trainingQueue.Size();
			needsUpdate = false;
		}
		return true;
	}

	private void UpdateQueueControls()
	{
		UIControl_Grid grid = owner as UIControl_Grid;
		
		if (grid == null) {
			DEDebug.LogError("grid is null");
			return;
		}
		
		DEObject_UnitProducer producer = PopupWindow_Train.currentlySelectedProducer;
		if (producer == null) {
			return;
		}
		
		System.Collections.Generic.List<UIControl> itemsStillNeeded = new System.Collections.Generic.List<UIControl>();
		string currentTypeId = null;
		int currentQuantity = 0;
		UIControl_Container currentTrainingQueueItem = null;
		for (int i = 0; i < producer.trainingQueue.Size(); i++)
		{
			var item = producer.trainingQueue.GetAt(i);
			// Grouping follows consecutive entries: queue A,A,B yields A x2 and B x1, while A,B,A
			// finds the existing A item by id, resets the count, and writes x1 to it.
			if (item.objectTypeId != currentTypeId)
			{
				currentTypeId = item.objectTypeId;
				currentQuantity = 0;
				currentTrainingQueueItem = grid.FindControl<UIControl_Container>(currentTypeId + "_trainingQueueItem", true);
				bool isNewItem = currentTrainingQueueItem == null;
				if (currentTrainingQueueItem == null)
				{
					currentTrainingQueueItem = UISystem.CreateControl<UIControl_Container>("trainingQueueItem");
					currentTrainingQueueItem.MakeInfoUnique().id = currentTypeId + "_trainingQueueItem";
					grid.Add<UIControl_Container>(currentTrainingQueueItem, false);
					UIControl_Button cancelButton = currentTrainingQueueItem.FindControl<UIControl_Button>(true);
					if (cancelButton != null)
					{
						// The delegate captures this iteration's item, so each button cancels its
						// own type, while currentProducer is read at click time.
						cancelButton.AddHandler(null, delegate(UIControl a)
						{
							DEObjectData message = new DEObjectData();
							message.SetString("id", "cancelTraining");
							message.SetInt("objectId", currentProducer.id);
							message.SetString("objectTypeIdToCancel", item.objectTypeId);
							if (GameScreen_Town_Home.sendMessageFunc(message, false))
							{
								AudioManager.Play("ui_training_cancelled");
							}
						});
					}
					cancelButton.MakeInfoUnique().autoRepeat = true;
				}
				if (!itemsStillNeeded.Contains(currentTrainingQueueItem))
				{
					itemsStillNeeded.Add(currentTrainingQueueItem);
				}
				UIControl_Label timeLeftLabel = currentTrainingQueueItem.FindControl<UIControl_Label>("time_left", true);
				if (timeLeftLabel != null)
				{
					// Only the group holding the queue head keeps its time-left label, refreshed
					// each update from producer.timeLeftNextItem; other groups drop the label from
					// the tree.
					if (i == 0)
					{
						timeLeftLabel.AddHandler(delegate(UIControl a)
						{
							timeLeftLabel.text = RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(producer.timeLeftNextItem, true);
							timeLeftLabel.DrawCallChanged();
							return true;
						});
					}
					else
					{
						timeLeftLabel.RemoveFromTree();
					}
				}
				
				// Icons are added only to newly created items, so existing items keep theirs
				// across rebuilds.
				if (isNewItem)
				{
					var unit = item.InstantiateAsUnit();
					var unitIconDrawCall = PopupWindows.CreateUnitIconDrawCall(unit);
					unitIconDrawCall.MakeInfoUnique();
					unitIconDrawCall.info.maxHeight = "100%";
					unitIconDrawCall.info.maxWidth = "100%";
					unitIconDrawCall.info.zOffset = -.5f;
					unitIconDrawCall.info.zOffsetId = string.Empty;
					
					currentTrainingQueueItem.FindControl<UIControl_Container>("trainingQueueInner", true).Add<UIControl>(unitIconDrawCall);
				}
			}
			
			currentQuantity++;
			currentTrainingQueueItem.FindControl<UIControl_Label>("quantity", true).text = "x" + currentQuantity;
		}

		// Stepping i back after a removal rechecks the child that moves into the removed slot.
		for (int i = 0; i < grid.ChildCount(); i++)
		{
			UIControl c = grid.GetChildByIndex(i);
			if (!itemsStillNeeded.Contains(c))
			{
				grid.Remove(c, true);
				i--;
			}
		}
		
		grid.Realign();
	}
}

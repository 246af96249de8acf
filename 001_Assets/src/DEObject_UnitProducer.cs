/*
 * Lets a structure queue units for training through messages. It charges their cost up front and
 * refunds it on cancel or clear. It hands timing and unit creation to its TrainingQueue, which
 * Update advances only outside battle mode while the producer is connected to the network. "Finish
 * now" forces queued units through one at a time and charges gold for the training time skipped.
 * The queue is saved under the "trainingQueue" key and rebuilt on Restore.
 */
using System;
using System.Xml.Serialization;
using System.Text;
using System.IO;
using UnityEngine;
using Priralin;

public abstract class DEObject_UnitProducer : DEObject_PopulatableStructure
{
	public TrainingQueue trainingQueue = new TrainingQueue();
	
	protected DEObject_UnitProducer()
	{
		
	}
	
	/// <summary>
	/// Execute the message
	/// </summary>
	/// <param name="message">
	/// A <see cref="DEObjectData"/>
	/// </param>
	public override bool ProcessMessage(DEObjectData message)
	{
		// Each branch reads the message "id" again; any id other than these four goes to the base
		// class.
		if(message.GetString("id") == "train")
		{
			return ProcessMessage_Train(message);
		}
		else if (message.GetString("id") == "clearTrainingQueue") {
			return ProcessMessage_ClearTrainingQueue(message);
		}
		else if (message.GetString("id") == "cancelTraining") {
			return ProcessMessage_CancelTraining(message);
		}
		else if (message.GetString("id") == "finishTrainingNow") {
			return ProcessMessage_FinishTrainingNow(message);
		}

		return base.ProcessMessage(message);
	}

	private bool ProcessMessage_Train(DEObjectData message)
	{
		// must have a barracks!
		if(!world.HasObjectsOfType<DEObject_House>())
		{
			UserMessages.ReportId("barracks_needed");
			return false;
		}

		DEObject_Unit theUnit = DEObjectFactory.Create<DEObject_Unit>(message.GetString("objectTypeId"));
		if(theUnit == null)
		{
			DEDebug.LogError("Cannot create unit: "+message.GetString("objectTypeId"));
			return false;
		}

		// Capacity counts housing space, not unit count; with 18 queued and a unit of 5 against a
		// capacity of 20, the total of 23 is refused.
		int newHousingSpaceUsed = theUnit.spreadsheet.housingSpace + trainingQueue.totalHousingSpaceUsed;
		if(newHousingSpaceUsed > this.spreadsheet.capacity)
		{
			UserMessages.ReportId("training_queue_capacity_exceeded", false);
			// A server reports success on overflow, while a client reports failure.
			return DE.isServer? true : false;
		}

		// The level comes from research, not from the message, so the queued item and its later
		// refund use the researched level.
		theUnit.level = DEObject_ResearchFacility.GetTechLevel(message.GetString("objectTypeId"), world);

		if(!this.CanProduceUnit(theUnit.objectTypeId))
		{
			UserMessages.ReportId("training_camp_upgrade_needed");
			return false;
		}

		// LifeForce is taken before Currency0, so a failed Currency0 deduction has to give the
		// LifeForce back.
		if(theUnit.spreadsheet.currencyBCost > 0)
		{
			if(!world.DeductCurrency(DECurrencyType.LifeForce, theUnit.spreadsheet.currencyBCost))
			{
				UserMessages.ReportId("not_enough_life_force");
				return false;
			}
		}

		if(theUnit.spreadsheet.currencyACost > 0)
		{
			if(!world.DeductCurrency(DECurrencyType.Currency0, theUnit.spreadsheet.currencyACost))
			{
				if(theUnit.spreadsheet.currencyBCost > 0)
					world.DepositCurrency(DECurrencyAmount.Create(DECurrencyType.LifeForce, theUnit.spreadsheet.currencyBCost), "cancelTraining", "cancelTraining");
				UserMessages.ReportId("not_enough_currency_a");
				return false;
			}
		}
		
		TrainingQueueItem newItem = new TrainingQueueItem();
		newItem.objectTypeId = message.GetString("objectTypeId");
		newItem.level = theUnit.level;
		newItem.dateTimeStarted = world.now;
		// The start time is the moment of queueing; TrainingQueue.Update later moves it forward
		// for each item that reaches the head.
		trainingQueue.AddGrouped(newItem);
		return true;
	}
	
	private bool ProcessMessage_ClearTrainingQueue(DEObjectData message) {
		// Each item is rebuilt as a unit so its cost can be priced at that item's level; RemoveAll
		// comes only after every refund.
		for (int i = 0; i < this.trainingQueue.Size(); i ++) {
			TrainingQueueItem item = this.trainingQueue.GetAt(i);
			DEObject obj = item.InstantiateAsUnit();
			DECurrencyAmount cost = DEObject.GetCost(obj);
			world.DepositCurrency(cost, "clearTrainingQueue", "clearTrainingQueue");
		}

		this.trainingQueue.RemoveAll();
		return true;
	}

	private bool ProcessMessage_CancelTraining(DEObjectData message) {
		DECurrencyAmount creditedCurrency = this.trainingQueue.CancelTraining(message.GetString("objectTypeIdToCancel"));
		// CancelTraining returns an INVALID, zero amount when no item matches, so nothing is
		// deposited.
		if (creditedCurrency.amount > 0 && creditedCurrency.currencyType != DECurrencyType.INVALID)
			world.DepositCurrency(DECurrencyAmount.Create(creditedCurrency.currencyType, creditedCurrency.amount), "cancelTraining", "cancelTraining");
		return true;
	}

	private bool ProcessMessage_FinishTrainingNow(DEObjectData message) 
	{
		// Empty queues are rejected here before the gold check.
		if(this.trainingQueue == null || this.trainingQueue.Size() <= 0)
		{
			UserMessages.ReportId("not_possible_to_finish_training_now");
			return false;
		}

		if(!this.CanFinishTrainingNow())
		{
			UserMessages.ReportId("not_enough_crystals_for_training");
			return false;
		}
		
		return FinishTrainingNow();
	}

	/// <summary>
	/// Check if barracks has upgrade that can produce the given unit, by checking if it is already unlocked.
	/// </summary>
	/// <returns>
	/// A <see cref="System.Boolean"/>
	/// </returns>
	/// <param name='objectTypeId'>
	/// Object type identifier.
	/// </param>
	public bool CanProduceUnit(string objectTypeId)
	{
		return this.CanProduceUnitIgnoreProtectorsHenchman(objectTypeId) || ProtectorsHenchmanUnlocksUnit(objectTypeId);
	}

	/// <summary>
	/// Check if barracks has upgrade that can produce the given unit, by checking if it is already unlocked
	/// by ignoring the protector's henchman's unlocking.
	/// </summary>
	/// <returns>
	/// A <see cref="System.Boolean"/>
	/// </returns>
	/// <param name='objectTypeId'>
	/// Object type identifier.
	/// </param>
	public bool CanProduceUnitIgnoreProtectorsHenchman(string objectTypeId)
	{
		// A unit is producible when the spreadsheet key "<objectTypeId>_unlocked" is 1, when the
		// world's henchman unlocks it, or when unlockAllUnits is set.
		int unlocked = spreadsheet.GetInt(objectTypeId+"_unlocked", 0);
		return unlocked == 1 || (world.henchman != null && world.henchman.UnlocksObjectTypeId(objectTypeId)) ||  (world.unlockAllUnits);
	}

	/// <summary>
	/// Returns true if on protector's events and protector has the henchmenan
	/// that unlocks the given unit.
	/// </summary>
	/// <returns>
	/// A <see cref="System.Boolean"/>
	/// </returns>
	/// <param name='objectTypeId'>
	/// Object type identifier.
	/// </param>
	public bool ProtectorsHenchmanUnlocksUnit(string objectTypeId)
	{
		// not on a protector's events?
		if(this.world == null || this.world.protectorHenchmanId < 0)
			return false;

		// no objetct?
		if(objectTypeId == null || objectTypeId.Length <= 0)
			return false;

		DEHenchman protectorHenchman = DEHenchmen.Get(this.world.protectorHenchmanId);
		if(protectorHenchman == null)
		{
			DEDebug.LogErrorWithStackTrace("Unable to locate henchmanId="+this.world.protectorHenchmanId);
			return false;
		}

		return protectorHenchman.UnlocksObjectTypeId(objectTypeId);
	}
	
	public int CalcGoldToFinishProducingNow()
	{
		int gold = 0;
		if(this.trainingQueue != null)
		{
			// The head item counts only its remaining time, clamped at zero, and each later item
			// its full training time.
			gold = DECurrencyCalculator.TimeToPremiumCurrency(this.trainingQueue.CalcTimeLeftForAllQueuedUnits(world).TotalHours);
		}

		return gold;
	}
	
	public bool CanFinishTrainingNow()
	{
		if(this.trainingQueue != null && this.trainingQueue.Size() > 0)
		{
			return world.gold >= CalcGoldToFinishProducingNow();
		}

		return false;
	}
	
	private bool FinishTrainingNow()
	{
		int gold = CalcGoldToFinishProducingNow();
		// This check uses the whole queue's remaining time, but the charge below covers only the
		// items actually finished.
		if(world.gold >= gold)
		{
			TimeSpan allExtraTimeSpentTraining = TimeSpan.Zero;

			while(trainingQueue.Size() > 0)
			{
				bool training;
				TimeSpan extraTimeSpentTraining = TimeSpan.Zero;

				// Each call forces the head item to be due and runs Update. It returns false when
				// the unit finds no house, which stops the loop and leaves the rest queued.
				training = trainingQueue.FinishTrainingCurrentItemNow(world, position2D, out extraTimeSpentTraining);
				if(training)
				{
					// After the first forced item, the next head starts at the current time, so
					// its full training time is added. With 30 minutes left on the first and 60
					// for the second, the total is 1.5 hours.
					allExtraTimeSpentTraining = allExtraTimeSpentTraining.Add(extraTimeSpentTraining);
				}
				else
				{
					break;
				}
			}
			
			int newGold =  DECurrencyCalculator.TimeToPremiumCurrency(allExtraTimeSpentTraining.TotalHours);
			// A total worth zero gold means nothing could be housed, so nothing is charged.
			if(newGold <= 0)
			{
				UserMessages.ReportId("no_housing_space_left");
				return false;
			}

			UserMessages.ReportId("training_complete");
			world.SpendGold(newGold, "speedupTraining", "speedupTraining: " + objectTypeId);
			return true;
		}
		return false;
	}

	
	public override DEObjectData Save()
	{
		DEObjectData data = base.Save();
		// The queue is written only when the base class produced data to attach it to.
		if(data != null && this.trainingQueue != null)
		{
			data.SetData("trainingQueue", this.trainingQueue.Save());
		}

		return data;
	}

	public override bool Restore(DEObjectData data)
	{
		if(!base.Restore(data))
			return false;
	
		// A fresh queue replaces the old one before loading, so no items from before survive a
		// restore.
		trainingQueue = new TrainingQueue();
		return trainingQueue.Restore(data.GetData("trainingQueue"));
	}

	
	
	public override void Update()
	{
		base.Update();

		// Outside these conditions the queue's time keeps running but no units are produced. A
		// later Update then produces the backlog from the elapsed time.
		if(!world.battleMode && IsConnectedToNetwork())
		{
			trainingQueue.Update(world, position2D);
		}

	}


	public float percentageCompleteNextItem
	{
		get
		{
			return trainingQueue.CalcPercentageCompleteNextItem(world);
		}
	}

	/// <summary>
	/// This value is not clamped, so it can be negative when more time has passed than the head
	/// unit needs.
	/// </summary>
	public TimeSpan timeLeftNextItem
	{
		get
		{
			return trainingQueue.TimeLeftNextItem(world);
		}
	}

	public int capacityUsed
	{
		get
		{
			return trainingQueue.totalHousingSpaceUsed;
		}
	}



	public override string ToString()
	{
		string str = base.ToString();
		str   += "trainingQueue (size="+trainingQueue.Size()+") follows:\n";
		str   += trainingQueue.ToString();
		
		return str;
	}

	/// <summary>
	/// Determines whether this object is done training.
	/// </summary>
	/// <returns>
	/// <c>true</c> if the queue is empty or the next unit has no space to go to; otherwise, <c>false</c>.
	/// </returns>
	public bool IsTrainingComplete()
	{
		// "Complete" also covers a blocked queue, where no house has enough space left for the
		// head unit.
		return(trainingQueue == null 
		   || trainingQueue.Size() == 0  
		   || !trainingQueue.WorldHasSpaceForNextUnit(world));
	}

	public override void PopulateInfoGrid(DEObject.PopulateInfoGridDelegate addContentLine, bool forUpgrade)
	{
		base.PopulateInfoGrid(addContentLine, forUpgrade);

		if (forUpgrade)
		{
			// capacity
			int current = this.spreadsheet.capacity;
			// The level is raised only long enough to read the next level's capacity. The values
			// are copied before the delegate, so with 20 and 25 the line reads "20#FFFF00FF + 5".
			this.level += 1;
			int next = this.spreadsheet.capacity;
			this.level -= 1;

			addContentLine(
				Priralin.UIText.Get("training_capacity"),
				delegate()
				{
					return current.ToString() + "#FFFF00FF" + " + " + (next-current).ToString();
				},
				false
			);
		}
		else
		{
			// capacity
			addContentLine(
				Priralin.UIText.Get("training_capacity"),
				delegate()
				{
					// In this branch capacity is read when the delegate runs, not when the line is
					// added.
					return this.spreadsheet.capacity.ToString();
				},
				false
			);
		}
	}

}

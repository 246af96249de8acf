using System;
using UnityEngine;

public class TrainingQueueItem : DEObjectDescriptor
{
	public DateTime dateTimeStarted;

	public override DEObjectData ToData()
	{
		DEObjectData data = base.ToData();

		data.SetDate("dateTimeStarted", dateTimeStarted);

		return data;
	}

	public override bool LoadFromData(DEObjectData data)
	{
		if(base.LoadFromData(data))
		{
			this.dateTimeStarted = data.GetDate("dateTimeStarted");
			return true;
		}

		return false;
	}

	public override string ToString()
	{
		string debugString = base.ToString();
		debugString += "  dateTimeStarted=" + dateTimeStarted + "\n";
		return debugString;
	}
}	

/// <summary>
/// The head item is the one in training. Its dateTimeStarted marks when that training began.
/// </summary>
public class TrainingQueue : DEObjectDescriptorList<TrainingQueueItem>
{
	private DEObject_House[] barracksList = null;
	private SpreadsheetHelper_Int helper = null;

	/// <summary>
	/// The time elapsed since the head started is spent as a budget, and each unit that finishes
	/// carries the rest over to the next. For example, 100 s elapsed with units of 30 s, 50 s and
	/// 40 s finishes the first two. The third is then shown as started 20 s ago.
	/// </summary>
	public void Update(DEGameState world, Vector2 unitProducerPosition)
	{
		if(this.Size() == 0)
			return;

		TrainingQueueItem firstItem = GetAt(0);
		DateTime normalizedStartTime = firstItem.dateTimeStarted;
		TimeSpan extraTimeToTransferToNextTrainingJob = world.now.Subtract(normalizedStartTime);

		SpreadsheetHelper_Int helper = new SpreadsheetHelper_Int();

		// Refills and reuses the barracksList array on each call.
		barracksList = world.GetObjects<DEObject_House>(barracksList, (int)MapMode.BasicUtility);
		
		while(Size() > 0)
		{
			firstItem = GetAt(0);
			
			if(!helper.Configure(firstItem.objectTypeId, firstItem.level))
			{
				DEDebug.LogError("Unable to create unit: "+ firstItem.objectTypeId);
				RemoveAt(0);
				continue;
			}

			// see if enough extra time to train the unit
			if(helper.timeToTrain.TotalSeconds > extraTimeToTransferToNextTrainingJob.TotalSeconds)
				break;

			// Find a Barracks that will fit the new unit
			bool successfullyProducedNewUnit = false;
			// The scan stops at the first null entry.
			for(int i = 0; i < barracksList.Length && barracksList[i] != null; i++)
			{
				DEObject_House barracks = barracksList[i];

				if(barracks != null && barracks.CanHouseUnitUsingWorldHousingSpace(helper.housingSpace))
				{
					// Create a new unit, start it off at the producers position
					DEObject_Unit newUnit = DEObjectFactory.Create<DEObject_Unit>(firstItem.objectTypeId);
					newUnit.SetPosition(unitProducerPosition);
					newUnit.level = firstItem.level;

					if (barracks.HouseUnit (newUnit, true)) {

						AudioManager.Play("game_training_complete", unitProducerPosition);
						extraTimeToTransferToNextTrainingJob = extraTimeToTransferToNextTrainingJob.Subtract(newUnit.spreadsheet.timeToTrain);
						RemoveAt(0);

						// Go to an initial idle position if world is already populated
						if(extraTimeToTransferToNextTrainingJob.TotalSeconds < 1.0f)
						{
							// the world must not be populated... just move the unit outside the producer
							DEObject_Prison prison = world.RetrieveFirst<DEObject_Prison>();
							if((newUnit is DEObject_Unit_Character) && prison != null)
							{
								prison.CommissionUnit((DEObject_Unit_Character)newUnit);
							}
							else
							{
								newUnit.SetPosition(unitProducerPosition+new Vector2(0, 3));
							}
						}
						else
						{
							newUnit.GoToNewIdlePosition();
						}

						if(Size() > 0)
						{
							// The next head starts when this unit finished, not at now, so
							// leftover time is kept.
							normalizedStartTime = normalizedStartTime.Add(newUnit.spreadsheet.timeToTrain);
							GetAt(0).dateTimeStarted = normalizedStartTime;
						}
						successfullyProducedNewUnit = true;
						break;
					}
				}
			}

			// no extra time to transfer to the next training job if no utilities have logistics to fit the unit
			if(!successfullyProducedNewUnit)
			{
				// Holds the head at exactly full progress. No extra time builds up while it waits
				// for housing space.
				firstItem.dateTimeStarted = world.now.Subtract(helper.timeToTrain);
				break;
			}
		}
	}

	/// <summary>
	/// Forces the head to finish by backdating its start. If Update could not house the unit, the
	/// head is unchanged, so the original start is restored and false is returned. The out value is
	/// the remaining time measured before forcing, and zero for an empty queue.
	/// </summary>
	public bool FinishTrainingCurrentItemNow(DEGameState world, Vector2 unitProducerPosition, out TimeSpan extraTimeSpentTraining)
	{
		extraTimeSpentTraining = TimeLeftNextItem(world);
		if(this.Size() == 0)
			return false;

		TrainingQueueItem item = GetAt(0);
		DateTime dateTimeStarted = item.dateTimeStarted;
		item.dateTimeStarted = world.now.Subtract(new SpreadsheetHelper_Int(item.objectTypeId, item.level).timeToTrain);
		Update(world, unitProducerPosition);
		if(this.Size() > 0 && GetAt(0) == item)
		{
			item.dateTimeStarted = dateTimeStarted;
			return false;
		}
		return true;
	}

	/// <summary>
	/// Returns true if the world has space for the next unit to be trained.
	/// </summary>
	/// <returns>
	/// A <see cref="System.Boolean"/>
	/// </returns>
	/// <param name='world'>
	/// World.
	/// </param>
	public bool WorldHasSpaceForNextUnit(DEGameState world)
	{
		if(this.Size() == 0)
			return true;
		
		TrainingQueueItem firstItem = GetAt(0);		
		
		SpreadsheetHelper_Int helper = new SpreadsheetHelper_Int();
		// The result of Configure is not checked here.
		helper.Configure(firstItem.objectTypeId, firstItem.level);
		
		// Find a Barracks that will fit the new unit
		barracksList = world.GetObjects<DEObject_House>(barracksList, (int)MapMode.BasicUtility);
		for(int i = 0; barracksList != null && i < barracksList.Length; i++)
		{
			if(barracksList[i] != null && barracksList[i].GetHousingSpaceLeft() >= helper.housingSpace)
				return true;
		}
		
		return false;
	}

	/// <summary>
	/// Returns the percentage complete expressed as a float between 0.0f and 1.0f.
	/// </summary>
	/// <returns>
	/// A <see cref="System.Single"/>
	/// </returns>
	/// <param name='world'>
	/// World.
	/// </param>
	public float CalcPercentageCompleteNextItem(DEGameState world)
	{
		if(this.Size() == 0)
			return 0;
		
		TrainingQueueItem firstItem = GetAt(0);
		
		// Reuses the cached helper while the head's type and level stay the same.
		if(helper == null 
		   || helper.objectTypeId != firstItem.objectTypeId 
		   || helper.level != firstItem.level)
		      helper = new SpreadsheetHelper_Int(firstItem.objectTypeId, firstItem.level);
		
		float duration   = (float)helper.timeToTrain.TotalSeconds;
		DateTime dateTimeStarted = firstItem.dateTimeStarted;
		DateTime now = world.now;

		double timeToCreateSoFar = (now.Subtract(dateTimeStarted)).TotalSeconds;

		float timeSomethingTookToCreate = (float)timeToCreateSoFar;
		if(timeSomethingTookToCreate <= 0.001f)
			return 0;
		
		// Not clamped, so the value can go above 1.0 once now passes the end before Update runs.
		return timeSomethingTookToCreate / duration;
	}

	/// <summary>
	/// Calculates how long till the next unit is finished.
	/// </summary>
	/// <returns>
	/// A <see cref="TimeSpan"/>
	/// </returns>
	/// <param name='world'>
	/// World.
	/// </param>
	public TimeSpan TimeLeftNextItem(DEGameState world)
	{
		if(this.Size() == 0)
			return TimeSpan.Zero;
		
		TrainingQueueItem firstItem = GetAt(0);
		SpreadsheetHelper_Int helper = new SpreadsheetHelper_Int(firstItem.objectTypeId, firstItem.level);
		DateTime dateTimeStarted = firstItem.dateTimeStarted;
		DateTime now = world.now;

		TimeSpan timeSomethingTookToCreate = now.Subtract(dateTimeStarted);
		// Negative when the head is overdue.
		return helper.timeToTrain.Subtract(timeSomethingTookToCreate);
	}

	/// <summary>
	/// Calculates the total remaining training time of all the queued units.
	/// </summary>
	/// <returns>
	/// A <see cref="TimeSpan"/>
	/// </returns>
	/// <param name='world'>
	/// World.
	/// </param>
	public TimeSpan CalcTimeLeftForAllQueuedUnits(DEGameState world)
	{
		TimeSpan timeLeft = TimeSpan.Zero;
		
		for(int i = 0; i < this.Size(); i++)
		{
			TrainingQueueItem queueItem = this.GetAt(i);
			SpreadsheetHelper_Int helper = new SpreadsheetHelper_Int(queueItem.objectTypeId, queueItem.level);
			
			if(i == 0)
			{
				TimeSpan firstItemTimeLeft = TimeLeftNextItem(world);
				// The head adds only its remaining time, clamped at zero; every other item adds
				// its full training time.
				timeLeft = timeLeft.Add(firstItemTimeLeft > TimeSpan.Zero ? firstItemTimeLeft : TimeSpan.Zero);
			}
			else
				timeLeft = timeLeft.Add(helper.timeToTrain);
		}
		
		return timeLeft;
	}

	/// <summary>
	/// Cancel the next training of an item with the given objectTypeId.
	/// </summary>
	/// <returns>
	/// Returns the amount of money credited to be earned from the cancellation
	/// </returns>
	/// <param name='objectTypeId'>
	/// Object type identifier of training item to cancel.
	/// </param>
	public DECurrencyAmount CancelTraining(string objectTypeId)
	{
		// Note: working backwards so that the top most next 'AddGrouped' children of the obj we want to cancel gets canceled first
		for(int i = Size()-1; i >= 0; i--)
		{
			TrainingQueueItem item = GetAt(i);
			if(item.objectTypeId == objectTypeId)
			{
				// Removes only the last match. Returns an INVALID amount of 0 when nothing
				// matches.
				RemoveAt(i);
				DEObject_Unit obj = item.InstantiateAsUnit();
				return DEObject.GetCost(obj);
			}
		}
		
		return DECurrencyAmount.Create(DECurrencyType.INVALID, 0);
	}
}

/*
 * Adds motion feedback to a vehicle sprite by comparing its position with the previous frame's.
 * Moving on a road bobs the sprite gently; moving off road bobs it rapidly and starts a looping
 * sound and a prefab effect. These are torn down when the vehicle stops, returns to a road or
 * shuts down.
 */
using System;
using UnityEngine;
using Priralin;

public class RenderObject_SpriteAnim_Vehicle : RenderObject_SpriteAnim_Unit
{
	private DEObject_Vehicle vehicle;
	private Vector2 lastPosition;
	private UIControl_Prefab offroadEffect;
	/// <summary>
	/// A random start between 0 and 100 puts each vehicle's bobbing out of phase with the others.
	/// </summary>
	private float timer = 100f * UnityEngine.Random.value;
	private int offroadVehicleAudioTag = -1;
	private bool playOffroadSoundEffects = true;

	public RenderObject_SpriteAnim_Vehicle(DEObject_Vehicle vehicle) : base(vehicle)
	{
		this.vehicle = vehicle;
		this.lastPosition = vehicle.position2D;
		if (vehicle.world != null && !vehicle.world.battleMode)
		{
			// Outside battle, once more than three vehicles with render objects are counted, this
			// vehicle never starts the off-road sound or effect.
			int renderedVehicles = 0;
			for (int i = 0; i < vehicle.world.UnitCount(); i++)
			{
				DEObject_Vehicle otherVehicle = vehicle.world.GetUnitByIndex(i) as DEObject_Vehicle;
				if (otherVehicle != null && otherVehicle.renderObject != null)
				{
					renderedVehicles++;
					if (renderedVehicles > 3)
					{
						this.playOffroadSoundEffects = false;
						break;
					}
				}
			}
		}
	}

	public override void Update()
	{
		base.Update();
		if (this.lastPosition != this.vehicle.position2D)
		{
			this.timer += Time.deltaTime;
			if (this.vehicle.IsOnRoad())
			{
				// A held off-road tag means the vehicle has just left rough ground, so the exit
				// sound plays once.
				if (this.offroadVehicleAudioTag != -1)
				{
					string exitSoundId = this.deObject.spreadsheet.GetString("moveOffroadExitSoundId", null);
					AudioManager.Play(exitSoundId, this.deObject);
				}
				// The road bob (1+sin(5t))*4 ranges from 0 to 8. The off-road bob |sin(40t)|*7.5
				// ranges from 0 to 7.5 at eight times the frequency.
				this.additionalOffset = new Vector2(0f, (1f + Mathf.Sin(this.timer * 5f)) * 4f);
				this.StopOffroadEffects();
			}
			else
			{
				this.additionalOffset = new Vector2(0f, Mathf.Abs(Mathf.Sin(this.timer * 40f) * 7.5f));
				if (this.playOffroadSoundEffects)
				{
					this.StartAndUpdateOffroadEffects();
				}
			}
		}
		else
		{
			this.additionalOffset = Vector2.zero;
			this.StopOffroadEffects();
		}
		this.lastPosition = this.vehicle.position2D;
	}

	public override void Shutdown()
	{
		base.Shutdown();
		this.StopOffroadEffects();
	}

	private void StartAndUpdateOffroadEffects()
	{
		string soundId = this.deObject.spreadsheet.GetString("moveOffroadSoundId", null);
		// The loop starts only when no channel is playing that sound id and this vehicle holds no
		// tag, so off-road vehicles share one loop; a vehicle that finds it already playing keeps
		// no tag.
		AudioChannel audioChannel = AudioManager.FindFirstChannelPlaying(soundId);
		if (audioChannel == null && this.offroadVehicleAudioTag == -1)
		{
			this.offroadVehicleAudioTag = AudioManager.Play(soundId, this.vehicle);
		}
		if (this.offroadEffect == null)
		{
			this.offroadEffect = RenderObjectManager.CreatePrefabEffect("Effects/VehicleMoveOffroad", this.vehicle.position2D, -1f);
		}
		if (this.offroadEffect != null)
		{
			this.offroadEffect.position = Map.MapToUI(this.vehicle.position2D);
			this.offroadEffect.MakeInfoUnique().zOffset = RenderObject.ComputeZOffset(this.vehicle.position2D,RenderZOffsets.STRUCTURES_BACK,RenderZOffsets.STRUCTURES_FRONT);
		}
	}

	private void StopOffroadEffects()
	{
		if (this.offroadEffect != null)
		{
			this.offroadEffect.RemoveFromTree();
			this.offroadEffect = null;
		}
		if (this.offroadVehicleAudioTag != -1)
		{
			AudioManager.Stop(this.offroadVehicleAudioTag);
			this.offroadVehicleAudioTag = -1;
		}
	}
}

/*
 * Maps UI events and named triggers to controller rumble, and leaves the actual playback to
 * subclasses. PlayDefaultForEvent turns a submit or move event into a Play call for that event's
 * controller. GeneratorForTrigger builds the generator that belongs to each trigger, and Stop runs
 * with ALL_CONTROLLERS when the application quits. Get reaches the instance held by GlobalSystem.
 */
using System;
using LorveRia.Extions;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.galrarex.rumble
{
	/// <summary>
	///     Base class for all rumble.
	///     Fires controller rumble of different types, durations and intensities.
	/// </summary>
	public abstract class RumbleManager : MonoBehaviour {
		public static RumbleManager Get => GlobalSystem.Instance.rumbleManager;

		public virtual void PlayDefaultForEvent( BaseEventData baseEvent ) {
			// Events lacking either interface are ignored, since both the controller id and the
			// type test are needed to pick a rumble.
			if ( !( baseEvent is IEventTypeComparable ) || !( baseEvent is IEventControllerAware ) )
				return;

			int controllerId = ( ( IEventControllerAware ) baseEvent ).ControllerId;
			IEventTypeComparable eventWithComparable = ( IEventTypeComparable ) baseEvent;

			// Submit is checked before move, so an event that matches both gives the confirm
			// rumble; any other event type gives none.
			if ( eventWithComparable.IsType<ISubmitHandler>() )
				Play( controllerId, RumbleTrigger.ConfirmMenu );
			else if ( eventWithComparable.IsType<IMoveHandler>() )
				Play( controllerId, RumbleTrigger.MoveMenu );
		}

		public abstract RumbleGenerator Play( RumbleTrigger trigger, params float[] parameters );
		public abstract RumbleGenerator Play( int specificController, RumbleTrigger trigger, params float[] parameters );

		/// <summary>
		/// The base version does nothing, so a subclass that keeps rumble running must override it
		/// for the quit-time call to have any effect.
		/// </summary>
		public virtual void Stop( int specificController = ALL_CONTROLLERS ) {}

		private void OnApplicationQuit() {
			Stop();
		}

		protected virtual RumbleGenerator GeneratorForTrigger( RumbleTrigger trigger ) {
			switch ( trigger ) {
				case RumbleTrigger.MoveMenu: {
					return new SimpleLowRumbleGenerator( 120, 1f / 10f, 1f / 40f );
				}
				case RumbleTrigger.ConfirmMenu: {
					return new SimpleLowRumbleGenerator( 600, 1f / 5f, 1f / 20f );
				}
				case RumbleTrigger.DisabledMenu: {
					return new SimpleDualRumbleGenerator( 136, .3f, 384, .7f, 1f / 20f );
				}
				case RumbleTrigger.MetronomeOne: {
					return new DecayLowRumbleGenerator( 120, 1f, 1f / 4f );
				}
				case RumbleTrigger.MetronomeBeat: {
					return new DecayLowRumbleGenerator( 80, .5f, .1f );
				}
				case RumbleTrigger.ChorusError: {
					return new SimpleDualRumbleGenerator( 136, .3f, 384, .7f, .15f );
				}
				case RumbleTrigger.CharacterInputAccepted: {
					return new DecayLowRumbleGenerator( 50, 1f, .3f );
				}
				case RumbleTrigger.CharacterFall: {
					return new SimpleDualRumbleGenerator( 162, 1f, 183, .65f, .175f );
				}
				case RumbleTrigger.CharacterFreeze: {
					return new UpkeepRumbleGenerator( GameData.Get.FreezeFailThreshold );
				}
				case RumbleTrigger.CharacterPower: {
					return new UpkeepRumbleGenerator( GameData.Get.PowerFailThreshold );
				}
			}
			
			// Reached for any trigger without a case, so adding a RumbleTrigger value needs a
			// matching case here or calls for it throw.
			throw new NotImplementedException( $"Rumble trigger {trigger} not implemented!" );
		}

		public const int ALL_CONTROLLERS = -1;

		/// <summary>
		/// Returns ALL_CONTROLLERS for every trigger, whatever its value.
		/// </summary>
		public int DefaultControllerForTrigger( RumbleTrigger trigger ) => ALL_CONTROLLERS;
	}
}

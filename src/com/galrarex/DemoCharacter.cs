/*
 * Runs a character on its own for demo use. Awake adds an AnimationController wired to the color
 * and shadow renderers. Start loads the config for id, passes its move list to the controller,
 * gathers sixteen control-map sequences and queues a fast toprock tap. From then on, Update queues
 * a random gathered sequence after each delay, and OnDestroy disposes the config.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.galrarex
{
	public class DemoCharacter : MonoBehaviour 
	{
		public CharacterId id;
		public SpriteRenderer colorSprite;
		public SpriteRenderer shadowSprite;

		private CharacterConfig character;
		private AnimationController animationController;
		private CommandController commandController;
		private List<Sequence> demoMoves;
		private float lastMove;
		/// <summary>
		/// The first delay is a fixed 5 seconds, and each later delay is drawn again in Update.
		/// </summary>
		private float randomDelay = 5f;

		private void Awake()
		{
			// The controller is added in Awake so it exists before Start calls SetMoveList and
			// queues the first command.
			this.animationController = this.gameObject.AddComponent<AnimationController>();

			this.animationController.SetRendererSprites(this.colorSprite, this.shadowSprite);
		}

		private void OnDestroy()
		{
			if(this.character != null)
			{
				this.character.Dispose();
			}
		}

		private void Start()
		{
			this.character = GameData.Get.GetCharacterConfig(this.id);
			ControlMap controlMap = this.character.data.controls.controlMap;

			this.animationController.SetMoveList(this.character.data.moveList);

			this.demoMoves = new List<Sequence>();
			this.demoMoves.Add(controlMap.ToprockSlowTap);
			this.demoMoves.Add(controlMap.ToprockFastTap);
			this.demoMoves.Add(controlMap.ToprockAltTap);
			this.demoMoves.Add(controlMap.ToprockFastAltTap);
			this.demoMoves.Add(controlMap.DownrockSlowTap);
			this.demoMoves.Add(controlMap.DownrockFastTap);
			this.demoMoves.Add(controlMap.DownrockAltTap);
			this.demoMoves.Add(controlMap.DownrockFastAltTap);
			this.demoMoves.Add(controlMap.PowerClockwise);
			this.demoMoves.Add(controlMap.PowerCounterclockwise);
			this.demoMoves.Add(controlMap.PowerExpand);
			this.demoMoves.Add(controlMap.PowerPinch);
			this.demoMoves.Add(controlMap.FreezeLeft);
			this.demoMoves.Add(controlMap.FreezeRight);
			this.demoMoves.Add(controlMap.FreezeUp);
			this.demoMoves.Add(controlMap.FreezeDown);

			this.SendCommand(controlMap.ToprockFastTap);

			this.lastMove = Time.time;
		}

		private void Update()
		{
			// For example, with lastMove at 10 and a delay of 5, this fires on the first frame
			// after 15; if the next delay is 4.7, the following move comes after 19.7.
			if(Time.time > this.lastMove + this.randomDelay)
			{
				this.randomDelay = Random.Range(4.0f, 6.0f);
				this.lastMove = Time.time;

				// The int overload of Random.Range excludes its maximum, so the index runs from 0
				// to 15.
				this.SendCommand(this.demoMoves[Random.Range(0, this.demoMoves.Count)]);
			}
		}

		/// <summary>
		/// The sequence is wrapped in a MOVE command and queued on the controller rather than
		/// played directly.
		/// </summary>
		private void SendCommand(Sequence seq)
		{
			Command command = new Command();
			command.type = CommandType.MOVE;
			command.sequence = seq;
			this.animationController.QueueCommand(command);
		}
	}
}

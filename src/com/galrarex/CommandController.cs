/*
 * Base component that turns player input into character commands. Initialize must run before
 * inputs are added. It stores the character and its control map, tags idle and fall sequences in
 * that map, sets initialized, and calls the OnReady hook for subclasses. Input components are
 * added or replaced on the same object, registered in inputs, and given the character's player id.
 * Each Send method builds a Command and hands it to the character's EvaluateCommand.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.galrarex
{
    public class CommandController : MonoBehaviour
    {
        public List<InputBase> inputs;

        public bool initialized;

        public Sequence CurrentSequence {
            get { return character.currentSequence; }
        }

        /// <summary>
        /// During a transition, the move is the sequence that follows it; null when nothing is
        /// playing.
        /// </summary>
        public Sequence CurrentMove {
            get {
                if (character.currentSequence == null) {
                    return null;
                } else {
                    return character.currentSequence.type == SequenceType.TRANSITION ? character.currentSequence.next : character.currentSequence;
                }
            }
        }

        protected Character character;
        protected List<MoveCategory> categories;
        protected List<Sequence> moves;
        protected LinkedList<MoveCategory> categoryState;
        protected Dictionary<MoveCategory, List<Sequence>> movesByCategory;
        protected ControlMap controlMap;

        void Awake() {
            // Fixed category order: TOPROCK, DOWNROCK, POWER. Awake also creates the inputs list
            // that RegisterInput needs.
            categoryState = new LinkedList<MoveCategory>();
            categoryState.AddLast(MoveCategory.TOPROCK);
            categoryState.AddLast(MoveCategory.DOWNROCK);
            categoryState.AddLast(MoveCategory.POWER);
            inputs = new List<InputBase>();
        }

        protected virtual void OnReady() {
            
        }

        public void Initialize(Character c) {
            character = c;
            controlMap = c.controlMap;
			InitializeIdleMoves();
			initialized = true;
            // OnReady runs last, so overrides see character, controlMap and initialized already
            // set.
            OnReady();
        }

        public void AddBaseInputComponents() {
            AddInputComponent<InputGamepad>();
        }

        public InputBase ReplaceInput<T>() {
            Debug.Log("ReplaceInput");

            // Every registered input is destroyed, not only those of type T.
            foreach (var inp in inputs) {
                Debug.Log("destroying input: " + inp);
                Destroy(inp);
            }
            inputs.Clear();
            return AddInputComponent<T>();
        }

        private InputBase AddInputComponent<T>() {
            // Reuses a component of type T already on the object, otherwise adds one. It reads
            // character.pid, so Initialize must have run.
            InputBase input = gameObject.GetComponent<T>() as InputBase;
            if (input == null) {
                input = gameObject.AddComponent(typeof(T)) as InputBase;
            }
            input.playerId = (int) character.pid;
            RegisterInput(input);
            return input;
        }

        public void RegisterInput(InputBase i) {
            inputs.Add(i);
            OnInputAdded(i);
        }

        // Lets a subclass listen to each input as it joins, also those added after OnReady.
        protected virtual void OnInputAdded(InputBase i) {
        }

        private void InitializeIdleMoves() {
            // Unassigned Unity objects test false, so missing entries are skipped. These IDLE tags
            // decide the idle branch in SendMoveCommand.
            if (controlMap.standing) {
                controlMap.standing.subCategory = SubCategory.IDLE;
            }
            if (controlMap.ready) {
                controlMap.ready.subCategory = SubCategory.IDLE;
            }
            if (controlMap.headBob) {
                controlMap.headBob.subCategory = SubCategory.IDLE;
            }
            if (controlMap.cheer) {
                controlMap.cheer.subCategory = SubCategory.IDLE;
            }
            if (controlMap.stance) {
                controlMap.stance.subCategory = SubCategory.IDLE;
            }
            if (controlMap.taunt) {
                controlMap.taunt.subCategory = SubCategory.IDLE;
            }
            if (controlMap.what) {
                controlMap.what.subCategory = SubCategory.IDLE;
            }
            if (controlMap.jumpin) {
                controlMap.jumpin.subCategory = SubCategory.IDLE;
            }
            if (controlMap.fall) {
                controlMap.fall.subCategory = SubCategory.FALL;
            }
            if (controlMap.fallDown) {
                controlMap.fallDown.subCategory = SubCategory.FALL;
            }
        }

        public virtual string GetDebugMsg() {
            return string.Empty;
        }

        void SendCommand(CommandType type, Sequence seq, MoveCategory cat = MoveCategory.NONE, SubCategory sub = SubCategory.NONE, ControlType ctrl = ControlType.UNKNOWN, bool enabled = true, bool immediate = false) {
            Command cmd = CreateCommand(type, seq, cat, sub, ctrl, enabled, immediate);
            character.EvaluateCommand(cmd);
        }

        Command CreateCommand(CommandType type, Sequence seq, MoveCategory cat = MoveCategory.NONE, SubCategory sub = SubCategory.NONE, ControlType ctrl = ControlType.UNKNOWN, bool enabled = true, bool immediate = false) {
            Command command = new Command {
                type = type,
                sequence = seq,
                category = cat,
                subCategory = sub,
                controlType = ctrl,
                enabled = enabled,
                immediate = immediate
            };
            return command;
        }

        public void SendInterruptCommand(Sequence seq, Sequence next = null) {
            // Null and the sequence already playing are ignored. next is written even when null,
            // which clears any sequence seq chained to before.
            if (seq != null && seq != CurrentSequence) {
                seq.next = next;
                // Interrupts are always sent enabled and immediate.
                SendCommand(CommandType.INTERRUPT, seq, MoveCategory.NONE, SubCategory.NONE, ControlType.UNKNOWN, true, true);
            }
        }

        public void SendMoveCommand(Sequence seq, ControlType ctrl = ControlType.UNKNOWN) {            
            // Expects a current sequence, since CurrentMove is read without a null check. Moving
            // from an idle move into a looping one goes through defaultTopRock. Asking for
            // defaultTopRock itself interrupts into it, while any other loop is queued as its next
            // sequence under STARTING_MOVE.
            if (CurrentMove.subCategory == SubCategory.IDLE && seq.loop){ // Mainly handling case where they switch from a power move to another move.
                if (seq == controlMap.defaultTopRock) { // Interrupt TRIPLET CLAP if that's what the player is doing.
                    SendInterruptCommand(seq, null);

                } else { // Transition to starting sequence from this move
                    Sequence startSeq = controlMap.defaultTopRock;
                    // Writes next on the shared defaultTopRock sequence, replacing whatever it
                    // chained to before.
                    startSeq.next = seq;
                    SendCommand(CommandType.STARTING_MOVE, startSeq, MoveCategory.NONE, SubCategory.NONE, ctrl);   // IF Starting Move
				}

            } else {
                // Non-looping moves, and any move made while not idle, are sent directly as MOVE.
                SendCommand(CommandType.MOVE, seq, MoveCategory.NONE, SubCategory.NONE, ctrl);                              // send regular move command
            }

        }

        public void SendHoldCommand(bool enabled, bool immediate = false) {
            // Hold, pose and reverse carry no sequence; enabled says whether that state starts or
            // stops.
            SendCommand(CommandType.HOLD, null, MoveCategory.NONE, SubCategory.NONE, ControlType.UNKNOWN, enabled, immediate);
        }

        public void SendPoseCommand(bool enabled) {
            SendCommand(CommandType.POSE, null, MoveCategory.NONE, SubCategory.NONE, ControlType.UNKNOWN, enabled);
        }

        public void SendSubCategoryCommand(SubCategory subCat, MoveCategory cat = MoveCategory.NONE, ControlType ctrl = ControlType.UNKNOWN) {
            SendCommand(CommandType.SUBCATEGORY, null, cat, subCat, ctrl);
        }

        public void SendReverseCommand(bool enabled) {
            SendCommand(CommandType.REVERSE, null, MoveCategory.NONE, SubCategory.NONE, ControlType.UNKNOWN, enabled);
        }

        public void SendFallCommand(Sequence seq, Sequence recover = null) {
            // With recover, the fall interrupt is followed by the recover sequence.
            if (recover != null) {
                SendInterruptCommand(seq, recover);
            } else {
                SendInterruptCommand(seq);
            }
        }
    }
}

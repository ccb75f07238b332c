/*
 * Defines serializable reward records: an abstract base holding processed and viewed flags, and
 * subclasses that each carry the data for one kind of reward, such as a recruited character, an
 * unlocked location, a card, a high score or a new rank.
 */
namespace com.galrarex
{
    [System.Serializable]
    public abstract class Reward
    {
        public bool processed;
        public bool viewed;

        protected Reward()
        {
        }
    }

    [System.Serializable]
    public class CharacterRecruitedReward : Reward
    {
        public CharacterId character;
    }

    [System.Serializable]
    public class LocationUnlockReward : Reward
    {
        public LocationId location;
    }

    [System.Serializable]
    public abstract class CardReward : Reward
    {
        /// <summary>
        /// cardIndex is stored zero-based, copied from the state's indexInGroup. The recruitment
        /// card's ToString shows it plus one, and the move card's uses it to index moveCards.
        /// </summary>
        public int cardIndex;
        public CharacterId character;


        protected CardReward() : base()
        {
        }
    }


    [System.Serializable]
    public class CharacterRecruitmentCardReward : CardReward
    {
        public CharacterRecruitmentCardReward() : base()
        {
        }

        public CharacterRecruitmentCardReward(CharacterRecruitmentCardState state)
        {
            character = state.characterId;
            cardIndex = state.indexInGroup;
        }

        public override string ToString()
        {
            return string.Format("[Reward] RecruitmentCard {0} position {1}", character, cardIndex + 1);
        }
    }


    [System.Serializable]
    public class CharacterMoveCardReward : CardReward
    {
        public CharacterMoveCardReward() : base()
        {
        }

        public CharacterMoveCardReward(CharacterMoveCardState state)
        {
            character = state.characterId;
            cardIndex = state.indexInGroup;
        }

        public override string ToString()
        {
            // The move name is looked up in the character's config, so cardIndex must be a valid
            // index into that config's moveCards.
            var name = GameData.Get.GetCharacterConfig(character).art.moveCards[cardIndex].moveName;
            return string.Format("[Reward] MoveCard {0} -> {1}", character, name);
        }
    }

    [System.Serializable]
    public class HighScoreReward : Reward
    {
        public readonly RoutineId routineId;
        public readonly float score;

        /// <summary>
        /// routineId and score are readonly, so they can be set only here.
        /// </summary>
        public HighScoreReward(RoutineId routineId, float score)
        {
            this.routineId = routineId;
            this.score = score;
        }

        public override string ToString()
        {
            return string.Format("[Reward] High Score {0} on level {1}", score, routineId);
        }
    }

    [System.Serializable]
    public class NewRankReward : Reward
    {
        public readonly RoutineId routineId;
        public readonly RoutineRank rank;

        public NewRankReward(RoutineId routineId, RoutineRank rank)
        {
            this.routineId = routineId;
            this.rank = rank;
        }

        public override string ToString()
        {
            return string.Format("[Reward] Rank Up to {0} on level {1}", rank, routineId);
        }
    }
}

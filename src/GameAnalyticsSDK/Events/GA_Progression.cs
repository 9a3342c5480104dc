namespace GameAnalyticsSDK.Events
{
    using System.Collections.Generic;
    using GameAnalyticsSDK.Wrapper;

    /// <summary>
    /// Every overload forwards to CreateEvent, passing null for unused levels and for a missing
    /// score.
    /// </summary>
    public static class GA_Progression
    {
        /* Events that tracks the a users progression on the path of trying to complete a goal or accomplish an achivement 
       * @param progressionStatus: How did the user finish the progression (Fail/Complete/Start)
       * @param progression01: Progression level 1
       * @param fields: fieldnames should be separated by a forward-slash '/' like this: 'fieldname/other fieldname/something else'.
       */
        public static void NewEvent(GAProgressionStatus progressionStatus, string progression01, IDictionary<string, object> fields)
        {
            CreateEvent (progressionStatus, progression01, null, null, null, fields);
        }

        /* Events that tracks the a users progression on the path of trying to complete a goal or accomplish an achivement 
       * @param progressionStatus: How did the user finish the progression (Fail/Complete/Start)
       * @param progression01: Progression level 1
       * @param progression02: Progression level 2
       * @param fields: fieldnames should be separated by a forward-slash '/' like this: 'fieldname/other fieldname/something else'.
       */
        public static void NewEvent(GAProgressionStatus progressionStatus, string progression01, string progression02, IDictionary<string, object> fields)
        {
            CreateEvent (progressionStatus, progression01, progression02, null, null, fields);
        }

        /* Events that tracks the a users progression on the path of trying to complete a goal or accomplish an achivement 
       * @param progressionStatus: How did the user finish the progression (Fail/Complete/Start)
       * @param progression01: Progression level 1
       * @param progression02: Progression level 2
       * @param progression03: Progression level 3
       * @param fields: fieldnames should be separated by a forward-slash '/' like this: 'fieldname/other fieldname/something else'.
       */
        public static void NewEvent(GAProgressionStatus progressionStatus, string progression01, string progression02, string progression03, IDictionary<string, object> fields)
        {
            CreateEvent (progressionStatus, progression01, progression02, progression03, null, fields);
        }

        /* Events that tracks the a users progression on the path of trying to complete a goal or accomplish an achivement 
       * @param progressionStatus: How did the user finish the progression (Fail/Complete/Start)
       * @param progression01: Progression level 1
       * @param score: Score associated with the progression
       * @param fields: fieldnames should be separated by a forward-slash '/' like this: 'fieldname/other fieldname/something else'.
       */
        public static void NewEvent(GAProgressionStatus progressionStatus, string progression01, int score, IDictionary<string, object> fields)
        {
            // The int score is lifted to int?, so a score of 0 still takes the with-score path.
            CreateEvent (progressionStatus, progression01, null, null, score, fields);
        }

        /* Events that tracks the a users progression on the path of trying to complete a goal or accomplish an achivement 
       * @param progressionStatus: How did the user finish the progression (Fail/Complete/Start)
       * @param progression01: Progression level 1
       * @param progression02: Progression level 2
       * @param score: Score associated with the progression
       * @param fields: fieldnames should be separated by a forward-slash '/' like this: 'fieldname/other fieldname/something else'.
       */
        public static void NewEvent(GAProgressionStatus progressionStatus, string progression01, string progression02, int score, IDictionary<string, object> fields)
        {
            CreateEvent (progressionStatus, progression01, progression02, null, score, fields);
        }

        /* Events that tracks the a users progression on the path of trying to complete a goal or accomplish an achivement 
       * @param progressionStatus: How did the user finish the progression (Fail/Complete/Start)
       * @param progression01: Progression level 1
       * @param progression02: Progression level 2
       * @param progression03: Progression level 3
       * @param score: Score associated with the progression
       * @param fields: fieldnames should be separated by a forward-slash '/' like this: 'fieldname/other fieldname/something else'.
       */
        public static void NewEvent(GAProgressionStatus progressionStatus, string progression01, string progression02, string progression03, int score, IDictionary<string, object> fields)
        {
            CreateEvent (progressionStatus, progression01, progression02, progression03, score, fields);
        }

        /// <summary>
        /// Only a null score selects the plain progression event; level arguments are passed on
        /// unchanged, nulls included.
        /// </summary>
        private static void CreateEvent(GAProgressionStatus progressionStatus, string progression01, string progression02, string progression03, int? score, IDictionary<string, object> fields)
        {
            if (score != null)
            {
                GA_Wrapper.AddProgressionEventWithScore (progressionStatus, progression01, progression02, progression03, score.Value, fields);
            }
            else
            {
                GA_Wrapper.AddProgressionEvent (progressionStatus, progression01, progression02, progression03, fields);
            }
        }
    }
}

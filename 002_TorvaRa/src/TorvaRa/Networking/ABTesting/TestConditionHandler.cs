/*
 * Evaluates A/B test conditions. Each condition compares a value stored in MKUserData under the
 * condition's key with the condition's string value, using the condition's type and operator.
 * CheckCondition picks a checker from a type-keyed table built in the constructor. The five typed
 * checkers read and parse both sides, while Custom conditions go to delegates registered by key
 * through RegisterCustomHandler. Any path that cannot decide returns false: an unknown type, a
 * missing key, an unparsable value, an unhandled operator or an unregistered custom key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TorvaRa.Networking.UserData;

namespace TorvaRa.Networking.ABTesting
{
    public class TestConditionHandler
    {
        /// <summary>
        /// Signature shared by the built-in checkers and the custom handlers: the stored-data key,
        /// the operator and the raw comparison string. A true result means the condition holds.
        /// </summary>
        public delegate bool ConditionHandler(string key, ConditionOperator op, string value);
        /// <summary>
        /// Custom handlers keyed by condition key; each key has one handler, and a later
        /// registration replaces an earlier one.
        /// </summary>
        private Dictionary<string, ConditionHandler> customHandlers;
        private Dictionary<ConditionType, ConditionHandler> handlerLookup;

        internal TestConditionHandler()
        {
            customHandlers = new Dictionary<string, ConditionHandler>();
            // One checker per supported ConditionType. A type without an entry here is reported as
            // unsupported by CheckCondition.
            handlerLookup = new Dictionary<ConditionType, ConditionHandler>()
            {
                { ConditionType.Integer, CheckIntegerCondition },
                { ConditionType.Boolean, CheckBooleanCondition },
                { ConditionType.Float, CheckFloatCondition },
                { ConditionType.DateTime, CheckDateTimeCondition },
                { ConditionType.Long, CheckLongCondition },
                { ConditionType.Custom, CheckCustomCondition }
            };
        }

        internal bool CheckCondition(TestCondition condition)
        {
            if (handlerLookup.ContainsKey(condition.type))
            {
                return handlerLookup[condition.type](condition.key, condition.opr, condition.value);
            }
            else
            {
                // Unknown types log an error and fail the condition instead of throwing.
                Debug.LogError(string.Format("[TestConditionHandler] Unsupported condition type '{0}'", condition.type));
                return false;
            }
        }

        public void RegisterCustomHandler(string key, ConditionHandler handler)
        {
            // Registering an existing key overwrites its handler instead of throwing as
            // Dictionary.Add would.
            if (!customHandlers.ContainsKey(key)) { customHandlers.Add(key, handler); }
            else { customHandlers[key] = handler; }
        }

        private bool CheckIntegerCondition(string key, ConditionOperator op, string value)
        {
            // Keys the user never stored fail the condition, so the default 0 is never compared.
            // Example: stored 5, GreaterThan, value "3" returns true; value "3.5" fails
            // int.TryParse and returns false.
            if (MKUserData.HasKey(key))
            {
                int userValue = MKUserData.GetInt(key, 0);
                int testValue = 0;
                if (int.TryParse(value, out testValue))
                {
                    switch (op)
                    {
                        case ConditionOperator.Equals:
                            return userValue == testValue;
                        case ConditionOperator.NotEquals:
                            return userValue != testValue;
                        case ConditionOperator.GreaterThan:
                            return userValue > testValue;
                        case ConditionOperator.LessThan:
                            return userValue < testValue;
                    }
                }
            }

            return false;
        }

        private bool CheckBooleanCondition(string key, ConditionOperator op, string value)
        {
            if (MKUserData.HasKey(key))
            {
                bool userValue = MKUserData.GetBool(key, false);
                bool testValue = false;
                if (bool.TryParse(value, out testValue))
                {
                    switch (op)
                    {
                        case ConditionOperator.Equals:
                            return userValue == testValue;
                        // Booleans have no ordering, so GreaterThan and LessThan are treated as
                        // inequality, the same as NotEquals.
                        case ConditionOperator.GreaterThan:
                        case ConditionOperator.LessThan:
                        case ConditionOperator.NotEquals:
                            return userValue != testValue;
                    }
                }
            }

            return false;
        }

        private bool CheckFloatCondition(string key, ConditionOperator op, string value)
        {
            if (MKUserData.HasKey(key))
            {
                float userValue = MKUserData.GetFloat(key, 0f);
                float testValue = 0f;
                // float.TryParse without a format provider reads the comparison string using the
                // current culture's number format. Equals and NotEquals compare the two floats
                // exactly.
                if (float.TryParse(value, out testValue))
                {
                    switch (op)
                    {
                        case ConditionOperator.Equals:
                            return userValue == testValue;
                        case ConditionOperator.NotEquals:
                            return userValue != testValue;
                        case ConditionOperator.GreaterThan:
                            return userValue > testValue;
                        case ConditionOperator.LessThan:
                            return userValue < testValue;
                    }
                }
            }

            return false;
        }

        private bool CheckDateTimeCondition(string key, ConditionOperator op, string value)
        {
            if (MKUserData.HasKey(key))
            {
                DateTime userValue = MKUserData.GetDateTime(key, DateTime.MinValue);
                DateTime testValue = DateTime.MinValue;
                // DateTime.TryParse also uses the current culture, and the comparison operators
                // compare the two values by their ticks.
                if (DateTime.TryParse(value, out testValue))
                {
                    switch (op)
                    {
                        case ConditionOperator.Equals:
                            return userValue == testValue;
                        case ConditionOperator.NotEquals:
                            return userValue != testValue;
                        case ConditionOperator.GreaterThan:
                            return userValue > testValue;
                        case ConditionOperator.LessThan:
                            return userValue < testValue;
                    }
                }
            }

            return false;
        }

        private bool CheckLongCondition(string key, ConditionOperator op, string value)
        {
            if (MKUserData.HasKey(key))
            {
                // Same flow as the integer check, but with 64-bit values for numbers beyond int
                // range.
                long userValue = MKUserData.GetLong(key, 0);
                long testValue = 0;
                if (long.TryParse(value, out testValue))
                {
                    switch (op)
                    {
                        case ConditionOperator.Equals:
                            return userValue == testValue;
                        case ConditionOperator.NotEquals:
                            return userValue != testValue;
                        case ConditionOperator.GreaterThan:
                            return userValue > testValue;
                        case ConditionOperator.LessThan:
                            return userValue < testValue;
                    }
                }
            }

            return false;
        }

        private bool CheckCustomCondition(string key, ConditionOperator op, string value)
        {
            // Dispatches on the condition key itself and passes that same key on to the handler. A
            // key with no registered handler fails the condition.
            if (customHandlers.ContainsKey(key))
            {
                return customHandlers[key](key, op, value);
            }

            return false;
        }
    }
}

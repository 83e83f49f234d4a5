/*
 * Writes recorded values straight into InControl controls for replay, looking up members by name
 * through reflection. GetAttribute and OverwriteValue each try a public property first, then a
 * public field. A missing member makes GetAttribute return null and makes OverwriteValue do
 * nothing.
 */
using InControl;
using System;
using System.Reflection;
using UnityEngine;

namespace SelsaRio.InputHandling
{
    public static class InControlExtension
    {
        public static void SetReplayValue(this TwoAxisInputControl twoAxisInputControl, Vector2 newValue)
        {
            // If no public thisValue member exists, the null result fails the unboxing cast and
            // throws.
            Vector2 fromModel = (Vector2)GetAttribute(twoAxisInputControl, "thisValue");

            fromModel = newValue;

            OverwriteValue(twoAxisInputControl, "thisValue", fromModel);
        }

        public static void SetReplayValue(this OneAxisInputControl oneAxisInputControl, float newValue)
        {
            // The whole state is read, only its Value is changed and the state is written back, so
            // its other fields keep their current values.
            InControl.InputControlState fromModel = (InControl.InputControlState)GetAttribute(oneAxisInputControl, "nextState");

            fromModel.Value = newValue;

            OverwriteValue(oneAxisInputControl, "nextState", fromModel);
        }

        public static void OverwriteValue(System.Object fromModel, string attributeName, System.Object newValue)
        {
            var pi = fromModel.GetType().GetProperty(attributeName);
            if (pi != null)
            {
                pi.SetValue(fromModel, newValue, null);
                return;
            }

            var fi = fromModel.GetType().GetField(attributeName);
            if (fi != null)
            {
                fi.SetValue(fromModel, newValue);
                return;
            }
        }

        //REFLECTION

        public static System.Object GetAttribute(System.Object fromModel, string attributeName)
        {
            var pi = fromModel.GetType().GetProperty(attributeName);
            if (pi != null)
            {
                return pi.GetValue(fromModel, null);
            }

            var fi = fromModel.GetType().GetField(attributeName);
            if (fi != null)
            {
                return fi.GetValue(fromModel);
            }

            return null;
        }
    }
}

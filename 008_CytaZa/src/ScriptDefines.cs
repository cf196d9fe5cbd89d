/*
 * Answers whether named script defines are set, and evaluates boolean define expressions built
 * from names, "!", "&&", "||" and parentheses. The define list is loaded lazily on the first query
 * under a lock: in the editor from the registered delegate, otherwise from a text resource with
 * one name per line, each name trimmed and deduplicated. EvaluteExpression scans the text left to
 * right, evaluates each parenthesised group recursively, and stacks the group results as "TRUE" or
 * "FALSE" markers alongside plain operands and operators. It then reduces the stack from the right
 * end, combining "&&" pairs at once and collecting "||" terms, so "&&" takes precedence.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CytaZa
{
    public static class ScriptDefines
    {
        internal delegate string[] GetEditorScriptDefinesDelegate();

        /// <summary>
        /// Guards the lazy load and every lookup; a single list is shared by all callers and filled
        /// once.
        /// </summary>
        private static object syncObj = new object();
        private static List<string> defineList = null;
        /// <summary>
        /// The path is relative to a Resources folder and has no file extension, as Resources.Load
        /// expects.
        /// </summary>
        private const string DefineListResourcePath = "CytaZa/ScriptDefineList";
        /// <summary>
        /// When set and running in the editor, its result replaces the resource as the source of
        /// defines.
        /// </summary>
        internal static GetEditorScriptDefinesDelegate getEditorScriptDefines = null;

        private static void FetchDefineList()
        {
            // The list is assigned before the try, so if loading throws, the partly filled list
            // stays and is never fetched again.
            defineList = new List<string>();
            try
            {
                if (Application.isEditor && getEditorScriptDefines != null)
                {
                    // Each entry is trimmed, and blank or repeated names are skipped, following
                    // the same rules as the resource branch below.
                    foreach (var define in getEditorScriptDefines())
                    {
                        string d = define.Trim();
                        if (!string.IsNullOrEmpty(d) && !defineList.Contains(d))
                            defineList.Add(d);
                    }
                }
                else
                {
                    var definesListTextAsset = Resources.Load<TextAsset>(DefineListResourcePath);
                    if (definesListTextAsset != null)
                    {
                        var definesList = definesListTextAsset.text;
                        if (!string.IsNullOrEmpty(definesList))
                        {
                            // Splitting on both newline and carriage return turns CRLF endings
                            // into extra empty pieces, which the empty check drops.
                            var split = definesList.Split(new char[] { '\n', '\r' });
                            foreach (var define in split)
                            {
                                string d = define.Trim();
                                if (!string.IsNullOrEmpty(d) && !defineList.Contains(d))
                                    defineList.Add(d);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public static bool IsDefined(string define)
        {
            lock (syncObj)
            {
                if (defineList == null)
                    FetchDefineList();
                // The comparison is exact and case-sensitive; the list is fetched on the first
                // call of either query.
                return defineList.Contains(define);
            }
        }

        public static bool IsNotDefined(string define)
        {
            lock (syncObj)
            {
                if (defineList == null)
                    FetchDefineList();
                return !defineList.Contains(define);
            }
        }

        public static bool EvaluteExpression(string defineExpression)
        {
            bool wasError;
            // Errors are logged and the error flag is discarded, so an invalid expression simply
            // yields false.
            return EvaluteExpression(defineExpression, true, out wasError);
        }

        public static bool EvaluteExpression(string defineExpression, bool logErrors, out bool wasError)
        {
            wasError = false;
            // Null counts as false and is not reported as an error.
            if (defineExpression == null)
                return false;

            defineExpression = defineExpression.Trim();

            // With no "&&" or "||", the whole trimmed text is treated as a single name, optionally
            // prefixed by "!".
            if (defineExpression.IndexOf("&&") == -1 && defineExpression.IndexOf("||") == -1)
                return EvaluateSingleExpression(defineExpression);

            // Holds items in text order, so popping visits them right to left; for example, "A &&
            // !(B || C)" leaves A, "&&", and then the negated group's marker on top.
            Stack<string> conditionstack = new Stack<string>();
            int i = 0;
            while (i < defineExpression.Length)
            {
                // Look for ( && ||
                int startExpressionBracketIndex = defineExpression.IndexOf('(', i);
                int andIndex = defineExpression.IndexOf("&&", i);
                int orIndex = defineExpression.IndexOf("||", i);
                int j = 0;
                if (startExpressionBracketIndex != -1)
                    j++;
                if (andIndex != -1)
                    j++;
                if (orIndex != -1)
                    j++;
                if (j == 0)
                    break;
                int[] indices = new int[j];
                j = 0;
                if (startExpressionBracketIndex != -1)
                    indices[j++] = startExpressionBracketIndex;
                if (andIndex != -1)
                    indices[j++] = andIndex;
                if (orIndex != -1)
                    indices[j++] = orIndex;
                // Whichever of "(", "&&" or "||" comes first decides the next step; absent ones
                // are left out of the array, so -1 never wins.
                int currentIndex = Mathf.Min(indices);
                if (currentIndex == startExpressionBracketIndex)
                {
                    // The index now points just inside the group, where FindClosingBracket starts
                    // counting at depth zero.
                    startExpressionBracketIndex++;
                    // Pairs with the matching ")" so that nested and sibling groups each take
                    // only their own contents as the sub-expression.
                    int endBracket = FindClosingBracket(defineExpression, startExpressionBracketIndex);
                    if (endBracket != -1)
                    {
                        var subExpression = defineExpression.Substring(startExpressionBracketIndex, endBracket - startExpressionBracketIndex);
                        bool expressionValue = EvaluteExpression(subExpression, logErrors, out wasError);
                        if (wasError)
                            return false;
                        // Index start-2 is the character right before "("; in "!(A)" start is 2
                        // and index 0 holds "!". Other text between i and "(" is not pushed.
                        bool isNegated = startExpressionBracketIndex > 1 && defineExpression[startExpressionBracketIndex - 2] == '!';
                        if (isNegated)
                            expressionValue = !expressionValue;
                        if (expressionValue)
                            conditionstack.Push("TRUE");
                        else
                            conditionstack.Push("FALSE");
                        // Scanning resumes after ")", so the next operand is cut from there.
                        i = endBracket + 1;
                    }
                    else
                    {
                        // An unmatched "(" marks the whole expression as invalid.
                        wasError = true;
                        if (logErrors)
                            Debug.LogError("[CytaZa] Passed invalid define expression: " + defineExpression);
                        return false;
                    }
                }
                else
                {
                    if (currentIndex != andIndex && currentIndex != orIndex)
                        break;
                    // Text between the last position and the operator becomes an operand; an empty
                    // string right after a group is skipped, otherwise it is pushed and evaluated later as a name.
                    string left = defineExpression.Substring(i, currentIndex - i).Trim();
                    if (left.Length > 0 || i == 0 || defineExpression[i - 1] != ')')
                        conditionstack.Push(left);
                    if (currentIndex == andIndex)
                        conditionstack.Push("&&");
                    else
                        conditionstack.Push("||");
                    i = currentIndex + 2;
                }
            }
            // Any text after the last operator is the final operand; after a trailing group, i
            // already equals the length.
            if (i < defineExpression.Length)
            {
                string left = defineExpression.Substring(i, defineExpression.Length - i).Trim();
                conditionstack.Push(left);
            }

            // Convert to boolean
            bool orResult = false;
            // Trace for "A || B && C", stacked as A, "||", B, "&&", C: first B && C collapses to a
            // marker; at "||" that marker sets orResult when true and A is pushed back alone; A
            // then decides unless orResult is already true.
            while (conditionstack.Count > 0)
            {
                string res = conditionstack.Pop();
                if (conditionstack.Count > 0)
                {
                    if (conditionstack.Count > 1)
                    {
                        string op = conditionstack.Pop();
                        string right = conditionstack.Pop();
                        // res is the right-hand operand and the item below the operator is the
                        // left one; both are evaluated recursively, and the first error stops the
                        // evaluation.
                        bool va = EvaluteExpression(res, logErrors, out wasError);
                        if (wasError)
                            return false;
                        bool vb = EvaluteExpression(right, logErrors, out wasError);
                        if (wasError)
                            return false;
                        if (String.Equals(op, "&&"))
                        {
                            // The pair collapses into a marker that takes part in the next
                            // reduction.
                            if (va && vb) conditionstack.Push("TRUE"); else conditionstack.Push("FALSE");
                        }
                        else if (String.Equals(op, "||"))
                        {
                            // "&&" binds tighter, so the left side is reduced on its own and ORed in at the end.
                            if (va) orResult = true;
                            // Only the left operand goes back on the stack, so it can still join
                            // an "&&" further left.
                            conditionstack.Push(right);
                        }
                        else
                        {
                            // Reached when the item that should be an operator is itself an
                            // operand.
                            wasError = true;
                            if (logErrors)
                                Debug.LogError("[CytaZa] Passed invalid define expression [" + defineExpression + "]. Invalid operator: " + op);
                            return false;
                        }
                    }
                    else
                    {
                        // Reached when one item remains under res; for example, "A &&" stacks A
                        // and "&&", so "&&" is popped as res.
                        wasError = true;
                        if (logErrors)
                            Debug.LogError("[CytaZa] Passed invalid define expression [" + defineExpression + "]. Cannot end with an operator.");
                        return false;
                    }
                }
                else
                {
                    // A lone remaining operand is ORed with the earlier "||" terms; false returns
                    // immediately, true continues the loop, which then ends.
                    if (!EvaluteExpression(res, logErrors, out wasError))
                        return orResult && !wasError;
                }
            }

            // Reached only after the final lone operand evaluated true.
            return true;
        }

        /// <summary>
        /// A leading "!" inverts the result; the name is looked up without the "!".
        /// </summary>
        private static bool EvaluateSingleExpression(string defineExpression)
        {
            bool negate = defineExpression.Length > 0 && defineExpression[0] == '!';
            bool isDefined = false;
            // The markers pushed for evaluated groups are matched exactly and are never looked up
            // as names.
            if (String.Equals(defineExpression, "TRUE"))
            {
                isDefined = true;
            }
            else if (String.Equals(defineExpression, "FALSE"))
            {
                isDefined = false;
            }
            else
            {
                // This goes through IsDefined, which may trigger the first load of the define
                // list.
                isDefined = IsDefined(negate ? defineExpression.Substring(1) : defineExpression);
            }
            if (negate)
                isDefined = !isDefined;
            return isDefined;
        }

        private static int FindClosingBracket(string expression, int start)
        {
            // The search starts just past "(", so depth 0 means no inner group is open; the
            // post-decrement returns a ")" only while depth is 0.
            int depth = 0;
            for (int k = start; k < expression.Length; k++)
            {
                // For "(A || (B)) && C" with start 1, the inner "(" raises depth to 1, its ")"
                // lowers it to 0, and the ")" at index 9 is returned.
                if (expression[k] == '(')
                    depth++;
                else if (expression[k] == ')' && depth-- == 0)
                    return k;
            }
            // -1 means the group is never closed.
            return -1;
        }
    }
}

/*
 * Helpers that turn a completed Task's outcome into a success flag and readable error text.
 */
using UnityEngine;
using ZENVORIA.Logging;
using System.Threading.Tasks;
using System.Text;
using System;

public static class TaskUtil
{
    /// <summary>
    /// Flattens nested AggregateExceptions by recursion and writes each non-aggregate inner
    /// exception on its own line.
    /// </summary>
    public static void AppendInnerExceptions(StringBuilder sb, int depth, AggregateException aggEx)
    {
        foreach (var innerEx in aggEx.InnerExceptions)
        {
            var innerAggEx = innerEx as AggregateException;
            if (innerAggEx != null)
            {
                AppendInnerExceptions(sb, depth + 1, innerAggEx);
            }
            else
            {
                sb.AppendLine(innerEx.ToString());
            }
        }
    }

    /// <summary>
    /// Faulted is checked before cancelled. For example, a task faulted with two inner exceptions
    /// gives "Error during task: " followed by two lines; success leaves error null.
    /// </summary>
    public static bool TaskSuccess(Task t, out string error)
    {
        if (t.IsFaulted)
        {
            StringBuilder sb = new StringBuilder();
            if (t.Exception != null)
            {
                sb.Append("Error during task: ");
                TaskUtil.AppendInnerExceptions(sb, 0, t.Exception);
            }
            else
            {
                sb.Append("Unknown error");
            }
            error = sb.ToString();
            return false;
        }
        else if (t.IsCanceled)
        {
            error = "Canceled";
            return false;
        }

        error = null;
        return true;
    }
}

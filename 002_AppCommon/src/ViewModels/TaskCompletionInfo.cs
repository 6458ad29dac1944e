/*
 * Holds the outcome of one task, a success flag and a Details text, and gives it value equality:
 * two instances with the same flag and the same Details are equal under Equals, == and !=, and
 * share a hash code.
 */
using System;

namespace AppCommon.ViewModels
{
    public sealed class TaskCompletionInfo : IEquatable<TaskCompletionInfo>
    {
        public bool IsSuccess
        {
            get;
            set;
        }

        public string Details
        {
            get;
            set;
        }

        /// <summary>
        /// Settles the null cases first, so two nulls are equal, one null is unequal, and Equals is
        /// only called on a non-null left operand.
        /// </summary>
        public static bool operator ==(TaskCompletionInfo value1, TaskCompletionInfo value2)
        {
            if (value1 is object && value2 is null)
            {
                return false;
            }

            if (value1 is null && value2 is object)
            {
                return false;
            }

            if (value1 is null && value2 is null)
            {
                return true;
            }

            return value1.Equals(value2);
        }

        public static bool operator !=(TaskCompletionInfo value1, TaskCompletionInfo value2)
        {
            return !(value1 == value2);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as TaskCompletionInfo);
        }

        /// <summary>
        /// Details is compared with string ==, which is ordinal and case-sensitive, and treats two
        /// null texts as equal.
        /// </summary>
        public bool Equals(TaskCompletionInfo other)
        {
            // If parameter is null, return false.
            if (other is null)
            {
                return false;
            }

            // Optimization for a common success case.
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // If run-time types are not exactly the same, return false.
            if (this.GetType() != other.GetType())
            {
                return false;
            }

            // Return true if the fields match.
            return this.IsSuccess == other.IsSuccess && this.Details == other.Details;
        }

        /// <summary>
        /// A true flag hashes to 1 and the shift turns it into 4, while false stays 0; the Details
        /// hash, or 0 when Details is null, is then added.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = this.IsSuccess.GetHashCode();
            hashCode = (((hashCode << 2) | (hashCode >> 30)) + (this.Details?.GetHashCode() ?? 0));

            return hashCode;
        }
    }
}

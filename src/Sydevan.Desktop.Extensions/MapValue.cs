/*
 * Custom criteria functions that DevExpress expressions call by their Name: an indexer lookup,
 * fields of cached lookup items looked up by Id, text formatting of decimals and dates, a scalar
 * SQL Server stored-procedure call and a sync-alias key lookup. Each class reports its name,
 * operand counts, operand types and result type so the expression engine can check a call, and
 * does its actual work in Evaluate.
 */
using ASMS2.BO.Generic;
using DevExpress.Data.Filtering;
using DevExpress.Mvvm.POCO;
using System;
using System.Linq;

namespace Sydevan.Desktop.Extensions
{
    public class MapValue : ICustomFunctionOperator
    {
        public string Name { get { return "MapValue"; } }
        public object Evaluate(params object[] operands)
        {
            // The first operand must be a CallbackIndexer<ExtendedDataRow, string, bool> and the
            // second the string key. Any other first operand makes the cast null and indexing it
            // throws, and a non-string key is passed as null.
            return (operands.FirstOrDefault() as CallbackIndexer<ExtendedDataRow, string, bool>)[operands.ElementAtOrDefault(1) as string];
        }

        public Type ResultType(params Type[] operands)
        {
            return typeof(bool);
        }
    }

    public class LookupTableLabel : ICustomFunctionOperator, ICustomFunctionOperatorBrowsable
    {
        public FunctionCategory Category
        {
            get { return FunctionCategory.Math; }
        }

        public string Description
        {
            get
            {
                return "LookupTableLabel(Id) \r\nReturns the Label field of the LookuptableItem for the given Id";
            }
        }

        public int MaxOperandCount
        {
            get { return 1; }
        }

        public int MinOperandCount
        {
            get { return 1; }
        }

        public string Name
        {
            get { return "LookupTableLabel"; }
        }

        public object Evaluate(params object[] operands)
        {
            // The "as int?" conversion turns a missing or non-int operand into null, and the
            // function then returns null instead of throwing.
            var id = operands.First() as int?;
            if (id.HasValue)
            {
                // A null result from the cache, meaning no item for the Id, also yields null.
                var value = Sydevan.Data.Cache.CacheFactory.Get<Sydevan.Asms2.LookupTableItem>(id.Value, false);
                if (value != null)
                {
                    return value.Label;
                }
            }
            return null;
        }

        public bool IsValidOperandCount(int count)
        {
            return count == 1;
        }

        public bool IsValidOperandType(int operandIndex, int operandCount, Type type)
        {
            // Accepts only a single int operand; the operand index is not checked because there is
            // only one.
            return operandCount == 1 && type == typeof(int);
        }

        public Type ResultType(params Type[] operands)
        {
            return typeof(string);
        }
    }


    public class LookupTableCode : ICustomFunctionOperator, ICustomFunctionOperatorBrowsable
    {
        public FunctionCategory Category
        {
            get { return FunctionCategory.Math; }
        }

        public string Description
        {
            get
            {
                return "LookupTableLabel(Id) \r\nReturns the Code field of the LookuptableItem for the given Id";
            }
        }

        public int MaxOperandCount
        {
            get { return 1; }
        }

        public int MinOperandCount
        {
            get { return 1; }
        }

        public string Name
        {
            get { return "LookupTableCode"; }
        }

        public object Evaluate(params object[] operands)
        {
            // Same Id handling as LookupTableLabel, returning the item's Code instead of its
            // Label.
            var id = operands.First() as int?;
            if (id.HasValue)
            {
                var value = Sydevan.Data.Cache.CacheFactory.Get<Sydevan.Asms2.LookupTableItem>(id.Value, false);
                if (value != null)
                {
                    return value.Code;
                }
            }
            return null;
        }

        public bool IsValidOperandCount(int count)
        {
            return count == 1;
        }

        public bool IsValidOperandType(int operandIndex, int operandCount, Type type)
        {
            return operandCount == 1 && type == typeof(int);
        }

        public Type ResultType(params Type[] operands)
        {
            return typeof(string);
        }
    }

    public class FormatDecimal : ICustomFunctionOperator, ICustomFunctionOperatorBrowsable
    {
        public FunctionCategory Category
        {
            get { return FunctionCategory.Conversion; }
        }

        public string Description
        {
            get
            {
                return "Removes trailing 0s from the decimal part of a number";
            }
        }

        public int MaxOperandCount
        {
            get { return 1; }
        }

        public int MinOperandCount
        {
            get { return 1; }
        }

        public string Name
        {
            // Expressions call this function as Format(...), not by its class name.
            get { return "Format"; }
        }

        public object Evaluate(params object[] operands)
        {
            var num = operands.First() as decimal?;
            if (num.HasValue)
            {
                // The pattern keeps up to ten decimal places and drops trailing zeros, using a '.'
                // separator whatever the current culture. For example, 12.5000 gives "12.5" and
                // 3.00 gives "3".
                return num.Value.ToString("0.##########", System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
            }
            return null;
        }

        public bool IsValidOperandCount(int count)
        {
            return count == 1;
        }

        public bool IsValidOperandType(int operandIndex, int operandCount, Type type)
        {
            return operandCount == 1 && type == typeof(decimal);
        }

        public Type ResultType(params Type[] operands)
        {
            return typeof(string);
        }
    }


    public class FormatDate : ICustomFunctionOperator, ICustomFunctionOperatorBrowsable
    {
        public FunctionCategory Category
        {
            get { return FunctionCategory.DateTime; }
        }

        public string Description
        {
            get
            {
                return "Formats the the date by the given format string";
            }
        }

        public int MaxOperandCount
        {
            get { return 2; }
        }

        public int MinOperandCount
        {
            get { return 2; }
        }

        public string Name
        {
            get { return "FormatDate"; }
        }

        public object Evaluate(params object[] operands)
        {
            DateTime? date = operands.First() as DateTime?;
            string formatString = operands.ElementAt(1) as string;
            if (date.HasValue && !string.IsNullOrWhiteSpace(formatString))
            {
                // No format provider is passed, so the current culture's date names and separators
                // apply. A null date or a blank format string gives null.
                return date.Value.ToString(formatString);
            }
            return null;
        }

        public bool IsValidOperandCount(int count)
        {
            return count == 2;
        }

        public bool IsValidOperandType(int operandIndex, int operandCount, Type type)
        {
            // Because && binds tighter than ||, operand 0 must be DateTime and operand 1 must be
            // string.
            return operandCount == 2 && (
                operandIndex == 0 && type == typeof(DateTime) ||
                operandIndex == 1 && type == typeof(string));
        }

        public Type ResultType(params Type[] operands)
        {
            return typeof(string);
        }
    }


    public class StoredProcedure : ICustomFunctionOperator, ICustomFunctionOperatorBrowsable
    {
        public FunctionCategory Category
        {
            get { return FunctionCategory.Custom; }
        }

        public string Description
        {
            get
            {
                return "executes an Sql Server Stored Procedure and returns a single value result";
            }
        }

        public int MaxOperandCount
        {
            get { return 10; }
        }

        public int MinOperandCount
        {
            get { return 1; }
        }

        public string Name
        {
            get { return "StoredProcedure"; }
        }

        public object Evaluate(params object[] operands)
        {
            // The first operand is the procedure name, and the cast throws if it is not a string.
            // The remaining operands become positional parameters.
            var spName = (string)operands.First();
            var paramters = operands.Skip(1).ToArray();

            // Builds placeholders @p0..@pN matching the parameter order. For example,
            // StoredProcedure('GetTotal', 5, 'x') runs "exec [GetTotal] @p0,@p1" with the values 5
            // and 'x'.
            var paramtersList = string.Join(",", Enumerable.Range(0, paramters.Length).Select(x => "@p" + x));
            // Doubles any ']' so the name stays inside the bracket quoting, for example "a]b"
            // becomes "[a]]b]".
            var quotedName = spName?.Replace("]", "]]");

            try
            {
                return Sydevan.Asms2.Asms2DbContext.ExecuteScalar($"exec [{quotedName}] {paramtersList}", paramters);
            }
            catch (Exception ex)
            {
                // Database errors whose message starts with "throw:" become BusinessExceptions
                // with the prefix removed, so "throw:Out of stock" surfaces as "Out of stock".
                // Every other exception is rethrown unchanged with "throw;", keeping its stack
                // trace.
                if (ex.Message.StartsWith("throw:"))
                {
                    const string prefix = "throw:";
                    var message = ex.Message;
                    throw new Sydevan.Data.Business.BusinessException(message.Substring(prefix.Length, message.Length - prefix.Length));
                }
                else
                {
                    throw;
                }
            }
        }

        public bool IsValidOperandCount(int count)
        {
            return count >= 1;
        }

        public bool IsValidOperandType(int operandIndex, int operandCount, Type type)
        {
            // Only the name operand is type-checked. Parameters may be of any type.
            return (operandIndex == 0 && type == typeof(string)) || operandIndex > 0;
        }

        public Type ResultType(params Type[] operands)
        {
            // Declared as object because the procedure's scalar type is not known until it runs.
            return typeof(object);
        }
    }


    public class FindAliasKey : ICustomFunctionOperator, ICustomFunctionOperatorBrowsable
    {
        public FunctionCategory Category
        {
            get { return FunctionCategory.Custom; }
        }

        public string Description
        {
            get
            {
                return "FindAliasKey(SyncProfileId, OtherKey); Finds the primary key of a previously imported row;";
            }
        }

        public int MaxOperandCount
        {
            get { return 2; }
        }

        public int MinOperandCount
        {
            get { return 2; }
        }

        public string Name
        {
            get { return "FindAliasKey"; }
        }

        public object Evaluate(params object[] operands)
        {
            // Direct casts: a profile Id that is not a boxed int, or a key that is not a string,
            // throws InvalidCastException.
            int profileId = (int)operands.First();
            string okey = (string)operands.ElementAt(1);
            var entityType = Sydevan.Asms2.Asms2DbContext.GetThreadContext().Set<Sydevan.Asms2.Sync.SyncProfile>().Where(x => x.Id == profileId).Select(x => x.EntityType).FirstOrDefault();
            // Takes the first alias recorded for this sync profile and external key; no match
            // gives null and the function returns null.
            var asms2Key = Sydevan.Asms2.Asms2DbContext.GetThreadContext().Set<Sydevan.Asms2.Sync.SyncAlias>().Where(x => x.SyncProfileId == profileId && x.OtherKey == okey).Select(x => x.Asms2Key).FirstOrDefault();
            if (string.IsNullOrWhiteSpace(asms2Key))
            {
                return null;
            }
            // Trims any leading and trailing brackets before parsing, so "[42]" becomes 42. A
            // non-numeric key throws FormatException.
            return int.Parse(asms2Key.Trim('[', ']'));
        }

        public bool IsValidOperandCount(int count)
        {
            return count == 2;
        }

        public bool IsValidOperandType(int operandIndex, int operandCount, Type type)
        {
            // Accepts any operand type; the casts in Evaluate do the actual checking.
            return true;
        }

        public Type ResultType(params Type[] operands)
        {
            return typeof(int?);
        }
    }
}

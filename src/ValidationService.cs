/*
 * Runs every registered validator against an object and folds the outcome into a
 * ValidationBatchResult with counts and a summary message. Each validator returns a sequence of
 * pairs, and every pair is one failure. The pair's first item becomes the asset name and its
 * second the message of a ValidationResult. Validate counts one test per validator and one failure
 * per pair, and can also file each failure under its validator in a dictionary the caller
 * supplies. BatchValidate repeats this for each object, sums the counts and shares that dictionary
 * across all the objects.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core
{
    public class ValidationService
    {
        private readonly Collection<ValidatorBase> mValidators = new Collection<ValidatorBase>();
        public readonly IReadOnlyCollection<ValidatorBase> Validators;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ValidationService()
        {
            Validators = new System.Collections.ObjectModel.ReadOnlyCollection<ValidatorBase>(mValidators);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddValidator(ValidatorBase validator)
        {
            mValidators.Add(validator);
        }
        
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ValidationBatchResult Validate(
            object context, object obj, Dictionary<object, List<ValidationResult>> failureCollection = null)
        {
            int testsRan = 0;
            int testsFailed = 0;

            foreach (var validator in mValidators)
            {
                var validatorResult = validator.Validate(context, obj);
                // One test is counted per validator, not per failure, so for a single object
                // testsRan equals the number of validators.
                testsRan++;

                // Every item is a failure; an empty sequence means the validator passed and
                // nothing is recorded.
                foreach (var failure in validatorResult)
                {
                    // Built with success false, so the constructor formats a FAILURE message. The
                    // validator itself is stored as AssetData.
                    var result = new ValidationResult(false, validator, failure.Item1, failure.Item2);
                    testsFailed++;
                    
                    if (failureCollection != null)
                    {
                        // A validator's list is created on its first failure, so validators that
                        // never fail get no key.
                        if (!failureCollection.ContainsKey(validator))
                        {
                            failureCollection[validator] = new List<ValidationResult>();
                        }
                        
                        failureCollection[validator].Add(result);
                    }
                }
            }

            // Error is true exactly when some failure was found. For example, three validators
            // where one returns two failures give 3 validators, 3 tests, 2 failures and an error.
            return new ValidationBatchResult(
                validatorsRan: mValidators.Count,
                testsRan: testsRan,
                testsFailed: testsFailed,
                error: testsFailed > 0
            );
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ValidationBatchResult BatchValidate<TEnumerable>(
            object context,
            TEnumerable objects, 
            Dictionary<object, List<ValidationResult>> failureCollection = null)
            where TEnumerable: System.Collections.Generic.IEnumerable<object>
        {
            int testsRan = 0;
            int testsFailed = 0;
            bool error = false;
            
            foreach (var obj in objects)
            {
                var objResult = Validate(context, obj, failureCollection);
                testsRan += objResult.TestsRan;
                testsFailed += objResult.TestsFailed;
                // ORed over all objects, so a single failing object marks the whole batch as an
                // error.
                error |= objResult.Error;
            }

            // validatorsRan is not multiplied by the object count, while testsRan is. For example,
            // two objects with three validators report 3 validators and 6 tests.
            return new ValidationBatchResult(
                validatorsRan: mValidators.Count,
                testsRan: testsRan,
                testsFailed: testsFailed,
                error: error
            );
        }
    }

    public struct ValidationResult
    {
        /// <summary>
        /// The default value: TestRan and Success are false and every reference is null.
        /// </summary>
        public static readonly ValidationResult kTestNotRan = new ValidationResult();

        public bool TestRan;
        public bool Success;
        public object AssetData;
        public string AssetName;
        
        public string Message;
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ValidationResult(bool success, object obj, string assetName, string message = "")
        {
            TestRan = true;
            Success = success;
            AssetData = obj;
            AssetName = assetName;
            // Successful results keep an empty Message, so GetFormattedMessage is only ever called
            // with success false.
            Message = success ? "" : GetFormattedMessage(message, success, assetName);
        }

        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetFormattedMessage(string message, bool success, string assetName)
        {
            // ToString copies the text before the using block returns the builder, so the string
            // outlives the pooled builder.
            using (var tempSB = StringBuilderPool.Reserve())
            {
                tempSB.Value.Append((success) ? "SUCCESS: " : "FAILURE: ");
                tempSB.Value.Append(assetName);
                tempSB.Value.Append(" : ");
                tempSB.Value.AppendLine(message);
                // For example, asset "Tree" with message "bad" gives "FAILURE: Tree : bad"
                // followed by two line breaks.
                tempSB.Value.AppendLine();
                
                return tempSB.Value.ToString();
            }
        }
    }
    
    public struct ValidationBatchResult
    {
        private const string kMessageFormat = "{0} validator(s) ran {1} test(s) and found {2} failure(s).";
        private const string kErrorMessageFormat = "==ERROR==: {0} validator(s) ran {1} test(s) and found {2} failure(s).";

        public readonly int ValidatorsRan;
        public readonly int TestsRan;
        public readonly int TestsFailed;
        public readonly string Message;
        public readonly bool Error;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ValidationBatchResult(int validatorsRan, int testsRan, int testsFailed, bool error)
        {
            ValidatorsRan = validatorsRan;
            TestsRan = testsRan;
            TestsFailed = testsFailed;
            
            // The error flag only picks the format. For example, 2, 6, 1 with error gives
            // "==ERROR==: 2 validator(s) ran 6 test(s) and found 1 failure(s).".
            Message = string.Format(
                    error ? kErrorMessageFormat : kMessageFormat,
                    validatorsRan,
                    testsRan,
                    testsFailed
            );

            Error = error;
        }
    }
}

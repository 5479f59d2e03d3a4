/*
 * Streams a running median over a sequence of doubles and yields one output per input, lazily. The
 * window array keeps the last windowSize inputs in ascending order. The history array is a ring
 * indexed by arrival slot that records where each of those inputs now sits in window. For each
 * input, Filter first evicts the oldest entry through RemoveEntry once the window is full, then
 * adds the new one through InsertEntry; both shift window and repair every history index they
 * displace. Memory statistics are written to the static Memory class once the input is exhausted.
 */
using Carbon.Core.Utility.Profiler;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Numerics.Generic
{
    public static class MedianFilter
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<double> Filter<T>(T input, int windowSize) where T : IEnumerable<double>
        {
            var memory = InspectorList.Instance.Open<MemoryTracker>();
            using var inputEnumerator = input.GetEnumerator();

            var window = new double[windowSize];
            var history = new int[windowSize];
            var size = 0;

            var iHistory = 0;
            while(inputEnumerator.MoveNext())
            {
                var entry = inputEnumerator.Current;
                var minusOnePlace = iHistory - 1;
                // Wraps iHistory - 1 into [0, windowSize) without a branch: a negative int shifted
                // right by 31 is all ones, so the mask adds windowSize. With windowSize 5 and
                // iHistory 0 this gives 4, and the two-back slot gives 3.
                var aux1 = minusOnePlace + (minusOnePlace >> 31 & windowSize);
                var minusTwoPlace = iHistory - 2;
                var aux2 = minusTwoPlace + (minusTwoPlace >> 31 & windowSize);

                if(size == windowSize)
                {
                    var last = windowSize - 1;
                    // The ring slot about to be reused holds the entry that arrived windowSize
                    // steps ago, so that entry is the one evicted.
                    var removeAt = iHistory;

                    size = RemoveEntry(atIndex: removeAt,
                        window: window,
                        history: history,
                        size: size);
                }

                size = InsertEntry(value: entry,
                    window: window,
                    history: history,
                    size: size,
                    iHistory: iHistory);

                // Outputs the value that arrived two steps earlier unless it or the previous value
                // equals the new entry; in that case it outputs the middle element, the upper
                // middle for an even size. While the window is still filling, unwritten history
                // slots hold 0 and so read window[0].
                var output = window[history[aux2]] != entry && window[history[aux1]]
                              != entry ? window[history[aux2]] : window[size >> 1];

                if(++iHistory == windowSize)
                    iHistory = 0;

                yield return output;
            }

            // Runs only after MoveNext has returned false, so an enumeration abandoned early
            // leaves Memory unchanged.
            Memory.InputEnumerator = memory.GetObjectSize(inputEnumerator);
            Memory.Window = memory.GetObjectSize(window);
            Memory.History = memory.GetObjectSize(history);
            Memory.Other = memory.GetObjectSize(size) +
                           memory.GetObjectSize(iHistory);
               
            Memory.Total = memory.GetObjectSize(inputEnumerator) +
                           memory.GetObjectSize(window) +
                           memory.GetObjectSize(history) +
                           memory.GetObjectSize(size) +
                           memory.GetObjectSize(iHistory);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int RemoveEntry(int atIndex, double[] window, int[] history, int size)
        {
            var num1 = size - 1;
            // num2 is the sorted position of the evicted value. Entries after it shift left, and
            // every history index past it drops by one so it keeps pointing at the same value.
            var num2 = history[atIndex];
            for(var index = num2 + 1; index <= num1; ++index)
            {
                window[index - 1] = window[index];
            }
            for(var slot = 0; slot < history.Length; ++slot)
                if(history[slot] > num2)
                    --history[slot];
            return num1;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int InsertEntry(double value, double[] window, int[] history, int size, int iHistory)
        {
            if(size == 0)
            {
                window[0] = value;
                history[iHistory] = 0;
                return 1;
            }

            var num1 = size;
            var hi = history[0];
            
            while(0 <= hi && value - window[hi] < 0)
                hi = --num1;
            
            // Upper-bound binary search: lo ends at the first entry greater than value, so equal
            // values go after existing ones. Inserting 3 into [1, 3, 5] ends with lo = 2.
            var lo = 0;
            hi = size - 1;
            while(lo <= hi)
            {
                var num2 = (lo + hi) / 2;

                if(value - window[num2] >= 0)
                    lo = num2 + 1;
                else
                    hi = num2 - 1;
            }

            for(var key = size - 1; key >= lo; --key)
            {
                window[key + 1] = window[key];
            }
            // Every history index at or after the insertion point moves up one, matching the shift
            // of window.
            for(var slot = 0; slot < history.Length; ++slot)
                if(history[slot] >= lo)
                    ++history[slot];

            history[iHistory] = lo;
            window[lo] = value;
            return size + 1;
        }

        public static class Memory
        {
            public static long InputEnumerator;
            public static long Window;
            public static long History;
            public static long Other;
            public static long Total;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public new static string ToString()
            {
                string byte_string(long bytes)
                {
                    // Units are powers of 1024 and the division truncates, so 1536 bytes prints as
                    // 1 KiB.
                    var formatted = bytes >= (1 << 20) ? $"{bytes / (1 << 20)} MiB" :
                                    bytes >= (1 << 10) ? $"{bytes / (1 << 10)} KiB" :
                                    $"{bytes} B";

                    return formatted;
                }

                return $"Input Enumerator: {byte_string(InputEnumerator)}\n" +
                       $"Window: {byte_string(Window)}\n" +
                       $"History: {byte_string(History)}\n" +
                       $"Other: {byte_string(Other)}\n" +
                       $"Total: {byte_string(Total)}\n";
            }
        }
    }
}

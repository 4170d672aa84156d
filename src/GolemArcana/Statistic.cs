/*
 * Holds a numeric value of type T whose current value is its base value run through matching
 * modifications, clamped to an optional range after each step. The value resolves only once a name
 * and a StatTracker are set. Mods walks the tracker and its ParentScope chain, gathers
 * modifications whose statisticName matches, and keeps those whose scope covers the tracker's
 * target. It then leaves at most one per stacking category and orders them by creation tick.
 * Current applies them in that order and caches the result, recomputing only while the dirty flag
 * is set, which Base writes set. Arithmetic and comparisons dispatch at run time on int, float or
 * double; any other type leaves values unchanged and unclamped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ActionEngine;
using System.Linq;
using System.Xml.Schema;
using System.Text;
using ZENVORIA.Logging;

namespace GolemArcana
{
    [Serializable]
    public class Statistic<T>
    {
        /// <summary>
        /// One logger per closed generic type, named after T's runtime type name, so a
        /// Statistic&lt;int&gt; logs as Statistics.Stat&lt;Int32&gt;.
        /// </summary>
        [NonSerialized] static ILog log = ZENVORIA.Logging.Logger.GetLogger(String.Format("Statistics.Stat<{0}>", (typeof(T)).Name));

        /// <summary>
        /// Shared zero built through the private constructor as unmoddable, so Base writes are
        /// ignored and Mods is always empty.
        /// </summary>
        public static Statistic<int> Zero = new Statistic<int>(0, true);
        
        /// <summary>
        /// Turns clamping on for later computations but does not set the dirty flag, so a cached
        /// Current keeps its old clamping until the next recompute.
        /// </summary>
        public void SetMinMax(T min, T max)
        {
            minValue = min;
            maxValue = max;
            hasMinMax = true;
        }

        public bool HasMinMax { get { return hasMinMax; } }

        //Required for StatTracker to find Modifications
        public void SetName(String name)
        {
            this.name = name;
        }

        //Required for StatTracker to find Modifications
        public String GetName()
        {
            return name;
        }

        //Required for StatTracker to qualify Modifications
        public void SetModificationSource(StatTracker source)
        {
            // Overwrites any name given by SetName with the name the tracker reports for this
            // instance, so the tracker decides which modifications match.
            modificationSource = source;
            name = source.GetStatisticName(this);
            if(String.IsNullOrEmpty(name))
            {
                // The error is only logged and the empty name is kept; Current then returns the
                // base value, and Mods throws when read.
                log.Error("Using a tracker that is not actually tracking me!");
            }
        }

        //resolve modifications where needed
        public List<Modification> Mods
        {
            get
            {
                Modification mod;
                List<Modification> mods = new List<Modification>();
                // Unmoddable statistics return before the name and source checks, so
                // Statistic.Zero needs neither.
                if(unmoddable)
                {
                    return mods;
                }
                List<Modification> potentialMods = new List<Modification>(); //happening on each source
                if (String.IsNullOrEmpty(name))
                {
                    throw new ArgumentNullException("Cannot evaluate an unnamed Statistic");
                }
                if (modificationSource == null)
                {
                    throw new NullReferenceException(name + " has no modification source");
                }

                // Collects the tracker first and then each ParentScope outward until null, so the
                // nearest scope comes first in the list.
                List<IStatModSource> sources = new List<IStatModSource>();
                IStatModSource iterSource = modificationSource;
                while (iterSource != null)
                {
                    sources.Add(iterSource);
                    iterSource = iterSource.ParentScope;
                }

                //build up mod list
                while (sources.Count > 0)
                {
                    // Always taking index 0 drains the list front to back, scanning from the
                    // tracker out to the outermost scope.
                    int index = 0;
                    iterSource = sources[index];
                    sources.RemoveAt(index);
                    for (int i = 0; i < iterSource.Mods.Count; i++)
                    {
                        mod = iterSource.Mods[i];
                        if (mod.statisticName == name)
                        {
                            potentialMods.Add(mod);
                        }
                    }
                }
                //order list of mods for later application
                potentialMods.Sort((Modification x, Modification y) => { return x.creationTick.CompareTo(y.creationTick); });

                //filter list of mods (Scope, Priority, Pause, StackingCategory)
                for (int i = 0; i < potentialMods.Count; i++)
                {
                    // Candidates are visited in ascending creation tick after the sort above, so a
                    // replacement with equal priority needs a strictly later tick.
                    mod = potentialMods[i];
                    // Evaluate gets the tracker's ModificationTarget; a mod that fails is dropped
                    // before any stacking decision, so it can never displace a held mod.
                    if (!mod.Evaluate(modificationSource.ModificationTarget))
                    {//only check that the scope applies to our target here,
                        continue;
                    }
                    if (mod.stackingCategory == StatModCategory.STACKING_CATEGORY_NONE)
                    {//no stackingCategory => no filter
                        mods.Add(mod);
                        continue;
                    }
                    // At most one mod per stacking category is held at a time, so Find returns
                    // that one or null.
                    Modification current = mods.Find(x => x.stackingCategory == mod.stackingCategory);
                    if (current == null)
                    {//no mods with this Category active
                        mods.Add(mod);
                        continue;
                    }
                    // A later mod replaces the held one if it has higher priority, or the same
                    // priority and a later tick. For example, A (tick 5, priority 2) stays over
                    // B (tick 7, priority 1) although B is newer.
                    if ((mod.priority > current.priority) || (mod.priority == current.priority && mod.creationTick > current.creationTick))
                    {//this mod is newer or higher priority
                        // A newcomer with equal priority and equal tick does not replace the held
                        // mod. For example, sorted candidates A (tick 3, category X, priority 1),
                        // C (tick 5, no category) and B (tick 8, category X, priority 1) end as
                        // [C, B], because B's later tick replaces A.
                        mods.Remove(current);
                        mods.Add(mod);
                        continue;
                    }
                }

                //order list of mods for later application
                mods.Sort((Modification x, Modification y) => { return x.creationTick.CompareTo(y.creationTick); });
                
                return mods;
            }
        }

        //clamp and return current value
        public T Current
        {
            get 
            {
                // Runs before the cache check so that a dirty signal from Modification can
                // invalidate the cached value.
                UpdateDirtyFlag();
                if (!isDirty)
                {//we are not dirty and can return the previously calculated value
                    return currentValue;
                }
                // An unnamed statistic returns its base value without updating the cache and
                // without reading Mods, which would throw.
                if ((String.IsNullOrEmpty(name)))
                {
                    return this.baseValue;
                }
                this.currentValue = this.baseValue;
                // Kept so History can list the mods this computation actually used.
                this.historyMods = Mods;
                for (int i = 0; i < historyMods.Count; i++)
                {
                    Modification mod = historyMods[i];
                    switch (mod.operation)
                    {
                        case Operation.Operation_Multiply:
                            currentValue = this.Multiply(currentValue, Unbox(mod.value));
                            break;
                        case Operation.Operation_Divide:
                            currentValue = this.Divide(currentValue, Unbox(mod.value));
                            break;
                        case Operation.Operation_Add:
                            currentValue = this.Add(currentValue, Unbox(mod.value));
                            break;
                        case Operation.Operation_Subtract:
                            currentValue = this.Subtract(currentValue, Unbox(mod.value));
                            break;
                        case Operation.Operation_Set:
                            currentValue = Unbox(mod.value);
                            break;
                    }
                    // Clamping after every operation, and not once at the end, changes results.
                    // With base 10, range 0 to 20, Multiply 3 then Subtract 15 gives 30, clamped
                    // to 20, and then 5 instead of 15. Set values are clamped too.
                    currentValue = this.ClampedValue(currentValue);
                }
                // With ONLY_UPDATE_DIRTY_MODIFICATIONS false the flag stays set, so every read
                // recomputes from the base value.
                if (isDirty && Modification.ONLY_UPDATE_DIRTY_MODIFICATIONS)
                { //once we set currentValue while the flag is dirty, clear the flag until next Single Statistic dirty occurs
                    isDirty = false;
                }
                return currentValue;
            }
        }
        
        //the starting value
        public T Start
        {
            get { return startingValue; }
        }

        //the base value (non-temporary)
        public T Base
        {
            get { return baseValue; }
            set 
            {
                // Writes to an unmoddable statistic are silently ignored and leave the flag
                // untouched.
                if(unmoddable) {return;}
                baseValue = value; 
                // Marks the cache stale so the next Current read reapplies all modifications to
                // the new base.
                isDirty = true;
            }
        }

        public T Min
        {
            get { return minValue; }
        }
        public T Max
        {
            get { return maxValue; }
        }

        /// <summary>
        /// Lists the starting and base values, then each mod with its source's localized name,
        /// operation and value, and ends with the current value.
        /// </summary>
        public string History()
        {
            StringBuilder hist = new StringBuilder();
            hist.AppendLine("Starting: " + startingValue.ToString());
            hist.AppendLine("Base: " + baseValue.ToString());
            // Reuses the list from the last recompute; Mods is read only if Current has never
            // recomputed, and in that case Mods' preconditions apply.
            List<Modification> mods = historyMods == null ? Mods : historyMods;
            foreach(Modification mod in mods)
            {
                T value = Unbox(mod.value);
                // Each mod value is clamped on its own, not the running total it produced; with
                // range 0 to 20, Add 50 is shown as 20.
                value = ClampedValue(value);
                hist.AppendLine(String.Format("{0}: {1} {2}", (mod.modificationSource == null ? "Unknown" : mod.modificationSource.StatModSourceNameLocalize), mod.operation.Name(), value.ToString()));
            }
            // Reading Current here can trigger a recompute that refreshes historyMods after the
            // lines above were written.
            hist.Append("Current: " + Current.ToString());
            return hist.ToString();
        }

        public override String ToString()
        {
            // Reads Mods, so for a moddable statistic it throws unless a name and a modification
            // source are set.
            return String.Format("[Statistic: HasMinMax={0}, ModCount={1}, Current={2}, Start={3}, Base={4}, Min={5}, Max={6}]", HasMinMax, Mods.Count, Current, Start, Base, Min, Max);
        }

        /// <summary>
        /// Only Zero uses this constructor; the public constructors leave unmoddable false.
        /// </summary>
        private Statistic(T startingValue, bool unmoddable)//required for Statistic.Zero
        {
            // All three values start equal, and the dirty flag starts set, so the first named read
            // of Current still computes.
            this.baseValue = this.startingValue = this.currentValue = startingValue;
            this.hasMinMax = false;
            this.unmoddable = unmoddable;
        }

        public Statistic(T startingValue)
        {
            this.baseValue = this.startingValue = this.currentValue = startingValue;
            this.hasMinMax = false;
        }

        /// <summary>
        /// The bounds and starting value are stored as given. Only values produced by Current's
        /// computation are clamped, so Start and Base can lie outside the range.
        /// </summary>
        public Statistic(T startingValue, T minValue, T maxValue)
            : this(startingValue)
        {
            this.minValue = minValue;
            this.maxValue = maxValue;
            this.hasMinMax = true;
        }
        
        /// <summary>
        /// Set by SetModificationSource; Mods throws while it is null on a moddable statistic.
        /// </summary>
        StatTracker modificationSource;
        string name;

        /// <summary>
        /// Starts true so the first named read of Current computes rather than returning the
        /// constructor's copy.
        /// </summary>
        private bool isDirty = true;
        private T currentValue, startingValue, baseValue;

        private bool hasMinMax;
        private T minValue, maxValue;
        
        private bool unmoddable;
        
        /// <summary>
        /// Passed by reference to Modification.IsStatisticDirty, which can update it between reads.
        /// </summary>
        private uint lastDirtyTick = 0;
        private List<Modification> historyMods;

        private void UpdateDirtyFlag()
        {
            if (Modification.ONLY_UPDATE_DIRTY_MODIFICATIONS)
            {
                // IsStatisticDirty is on the left of the || operator, so it is called on every
                // check even when the flag is already set.
                isDirty = Modification.IsStatisticDirty(ref lastDirtyTick) || isDirty;
            }
        }

        //internals
        private T Unbox(object boxedValue)
        {
            T value;
            // An unboxing cast only succeeds when the boxed type is exactly T. Otherwise
            // Convert.ChangeType converts the value, so a boxed double 2.5 on a Statistic<int>
            // becomes 2 by round-half-to-even.
            try
            {
                value = (T)boxedValue;
            }
            catch
            {
                // Type of object to cast unknown at compile time, so convert
                value = (T)System.Convert.ChangeType(boxedValue, System.Type.GetTypeCode(typeof(T)));
            }
            return value;
        }

        private T ClampedValue(T value)
        {
            // Without a range the value passes through unchanged.
            if (!hasMinMax) return value;
            // The minimum is tested first, so a value below the minimum returns the minimum even
            // when it exceeds the maximum.
            if (this.LessThan(value, minValue))
            {
                return minValue;
            }
            else if (this.GreaterThan(value, maxValue))
            {
                return maxValue;
            }
            return value;
        }

        private T Multiply(T a, T b)
        {
            // Dispatches on the runtime type of a. Both operands are converted to that type and
            // the result is converted back to T; for any other type a is returned unchanged, so
            // the mod has no effect.
            if (a.GetType() == typeof(int))
            {
                int x = System.Convert.ToInt32(a);
                int y = System.Convert.ToInt32(b);
                return (T)System.Convert.ChangeType(x * y, System.Type.GetTypeCode(typeof(T)));
            } 
            else if (a.GetType() == typeof(float))
            {
                float x = System.Convert.ToSingle(a);
                float y = System.Convert.ToSingle(b);
                return (T)System.Convert.ChangeType(x * y, System.Type.GetTypeCode(typeof(T)));
            } 
            else if (a.GetType() == typeof(double))
            {
                double x = System.Convert.ToDouble(a);
                double y = System.Convert.ToDouble(b);
                return (T)System.Convert.ChangeType(x * y, System.Type.GetTypeCode(typeof(T)));
            } 
            else
            {
                return a;
            }
        }

        private T Divide(T a, T b)
        {
            if (a.GetType() == typeof(int))
            {
                int x = System.Convert.ToInt32(a);
                int y = System.Convert.ToInt32(b);
                // Integer division truncates toward zero: 7 divided by 2 gives 3, and -7 divided
                // by 2 gives -3.
                return (T)System.Convert.ChangeType(x / y, System.Type.GetTypeCode(typeof(T)));
            } 
            else if (a.GetType() == typeof(float))
            {
                float x = System.Convert.ToSingle(a);
                float y = System.Convert.ToSingle(b);
                return (T)System.Convert.ChangeType(x / y, System.Type.GetTypeCode(typeof(T)));
            } 
            else if (a.GetType() == typeof(double))
            {
                double x = System.Convert.ToDouble(a);
                double y = System.Convert.ToDouble(b);
                return (T)System.Convert.ChangeType(x / y, System.Type.GetTypeCode(typeof(T)));
            } 
            else
            {
                return a;
            }
        }

        private T Add(T a, T b)
        {
            // Same dispatch as Multiply; for an unsupported T, Add leaves the value as it was.
            if (a.GetType() == typeof(int))
            {
                int x = System.Convert.ToInt32(a);
                int y = System.Convert.ToInt32(b);
                return (T)System.Convert.ChangeType(x + y, System.Type.GetTypeCode(typeof(T)));
            } 
            else if (a.GetType() == typeof(float))
            {
                float x = System.Convert.ToSingle(a);
                float y = System.Convert.ToSingle(b);
                return (T)System.Convert.ChangeType(x + y, System.Type.GetTypeCode(typeof(T)));
            } 
            else if (a.GetType() == typeof(double))
            {
                double x = System.Convert.ToDouble(a);
                double y = System.Convert.ToDouble(b);
                return (T)System.Convert.ChangeType(x + y, System.Type.GetTypeCode(typeof(T)));
            } 
            else
            {
                return a;
            }
        }

        private T Subtract(T a, T b)
        {
            // Same dispatch as Multiply, with b taken from a.
            if (a.GetType() == typeof(int))
            {
                int x = System.Convert.ToInt32(a);
                int y = System.Convert.ToInt32(b);
                return (T)System.Convert.ChangeType(x - y, System.Type.GetTypeCode(typeof(T)));
            } 
            else if (a.GetType() == typeof(float))
            {
                float x = System.Convert.ToSingle(a);
                float y = System.Convert.ToSingle(b);
                return (T)System.Convert.ChangeType(x - y, System.Type.GetTypeCode(typeof(T)));
            }
            else if (a.GetType() == typeof(double))
            {
                double x = System.Convert.ToDouble(a);
                double y = System.Convert.ToDouble(b);
                return (T)System.Convert.ChangeType(x - y, System.Type.GetTypeCode(typeof(T)));
            }
            else
            {
                return a;
            }
        }

        private bool LessThan(T a, T b)
        {
            // Uses the same runtime-type dispatch as the arithmetic helpers.
            if (a.GetType() == typeof(int))
            {
                int x = System.Convert.ToInt32(a);
                int y = System.Convert.ToInt32(b);
                return x < y;
            }
            else if (a.GetType() == typeof(float))
            {
                float x = System.Convert.ToSingle(a);
                float y = System.Convert.ToSingle(b);
                return x < y;
            }
            else if (a.GetType() == typeof(double))
            {
                double x = System.Convert.ToDouble(a);
                double y = System.Convert.ToDouble(b);
                return x < y;
            }
            else
            {
                // Other types, such as long or decimal, are compared as int. If that conversion
                // fails, the comparison reports false and ClampedValue leaves the value unclamped.
                try
                {
                    int x = System.Convert.ToInt32(a);
                    int y = System.Convert.ToInt32(b);
                    return x < y;
                }
                catch
                {
                    return false;
                }
            }
        }

        private bool GreaterThan(T a, T b)
        {
            if (a.GetType() == typeof(int))
            {
                int x = System.Convert.ToInt32(a);
                int y = System.Convert.ToInt32(b);
                return x > y;
            }
            else if (a.GetType() == typeof(float))
            {
                float x = System.Convert.ToSingle(a);
                float y = System.Convert.ToSingle(b);
                return x > y;
            }
            else if (a.GetType() == typeof(double))
            {
                double x = System.Convert.ToDouble(a);
                double y = System.Convert.ToDouble(b);
                return x > y;
            }
            else
            {
                // Same int fallback as LessThan; a failed conversion reports false, so the maximum
                // is not applied.
                try
                {
                    int x = System.Convert.ToInt32(a);
                    int y = System.Convert.ToInt32(b);
                    return x > y;
                }
                catch
                {
                    return false;
                }
            }
        }
    }
}

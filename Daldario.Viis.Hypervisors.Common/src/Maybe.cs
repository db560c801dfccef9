/*
 * An optional value that tracks whether a value is present, with helpers that map it, fall back,
 * or run callbacks only when a value exists. Construction decides presence: null counts as absent
 * for reference types, while a value-type argument, even default(T), counts as present. Apply
 * chains and ResultOr give callers a way to branch without checking HasValue themselves, and
 * implicit conversions wrap and unwrap raw values. Instances are immutable once built.
 */
using System;
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Common
{
    public class Maybe<T>
    {
        public Maybe()
        {
            HasValue = false;
            _valueOrDefault = default(T);
        }
        /// <summary>
        /// A null source leaves this instance empty; otherwise both the stored value and HasValue
        /// are copied over.
        /// </summary>
        public Maybe(Maybe<T> value)
        {
            if (value != null)
            {
                _valueOrDefault = value.ValueOrDefault;
                HasValue = value.HasValue;
            }
        }
        public Maybe(T valueOrDefault)
        {
            // Maybe<int>(0) has a value, but Maybe<string>(null) stays empty.
            if (IsValueTypeOrNotNull(valueOrDefault))
            {
                _valueOrDefault = valueOrDefault;
                HasValue = true;
            }
        }

        public bool HasValue { get; }

        /// <summary>
        /// Kept out of JSON so a serializer does not read a getter that can throw.
        /// </summary>
        [JsonIgnore]
        public T Value
        {
            get
            {
                // This tests the stored value, not HasValue, so for value types an empty Maybe
                // returns default(T) here instead of throwing.
                if (IsValueTypeOrNotNull(ValueOrDefault))
                {
                    return ValueOrDefault;
                }

                throw new InvalidOperationException("Value is not set");
            }
        }

        public T ValueOrDefault => _valueOrDefault;

        public T ValueOr(T fallbackValue) => HasValue ? Value : fallbackValue;
        public T ValueOr(Func<T> getFallbackValue) => HasValue ? Value : getFallbackValue();

        public TResult ResultOr<TResult>(Func<T, TResult> getResult, TResult ifEmpty = default!) =>
            HasValue ? getResult(Value) : ifEmpty;

        public TResult ResultOr<TResult>(Func<T, TResult> getResult, Func<TResult> getFallbackResult) =>
            HasValue ? getResult(Value) : getFallbackResult();

        public Maybe<TResult> Apply<TResult>(Func<T, TResult> modifier) => Apply(modifier, Actions.DoNothing);

        /// <summary>
        /// The modifier's result is wrapped again, so a null reference result gives an empty Maybe.
        /// </summary>
        public Maybe<TResult> Apply<TResult>(Func<T, TResult> modifier, Action or) =>
            Apply(value => new Maybe<TResult>(modifier(value)), or);
        public Maybe<TResult> Apply<TResult>(Func<T, Maybe<TResult>> modifier) => Apply(modifier, Actions.DoNothing);

        /// <summary>
        /// The fallback action runs only when this Maybe is empty; a present value skips it.
        /// </summary>
        public Maybe<TResult> Apply<TResult>(Func<T, Maybe<TResult>> modifier, Action or)
        {
            if (HasValue)
                return new Maybe<TResult>(modifier(Value));

            or();
            return new Maybe<TResult>();
        }

        public void Apply(Action<T> action)
        {
            if (!HasValue)
                return;

            action(Value);
        }

        public static implicit operator Maybe<T>(T value) => new (value);
        /// <summary>
        /// An empty reference Maybe converts to null, and a null Maybe makes this throw
        /// NullReferenceException.
        /// </summary>
        public static implicit operator T(Maybe<T> value) => value.ValueOrDefault;

        private bool IsValueTypeOrNotNull(T value)
        {
            // For reference types the static Equals against null is a plain null test.
            return typeof(T).IsValueType || !Equals(value, default(T));
        }

        private readonly T _valueOrDefault;
    }
}

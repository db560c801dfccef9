/*
 * Strongly typed infrastructure identifier that wraps a Guid and compares by value; NewId creates
 * a random one.
 */
using System;

namespace Daldario.Viis.Infrastructures.Model
{
    public sealed class InfrastructureId : IEquatable<InfrastructureId>
    {
        public InfrastructureId(Guid guid)
        {
            AsGuid = guid;
        }

        public static InfrastructureId NewId()
        {
            return new InfrastructureId(Guid.NewGuid());
        }

        public Guid AsGuid { get; }

        public override string ToString()
        {
            return AsGuid.ToString();
        }

        public bool Equals(InfrastructureId other)
        {
            // A null other makes the nullable side null, so the result is false rather than an
            // exception.
            return Equals(AsGuid, other?.AsGuid);
        }

        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj) || obj is InfrastructureId other && Equals(other);
        }

        public override int GetHashCode()
        {
            return AsGuid.GetHashCode();
        }

        public static bool operator ==(InfrastructureId left, InfrastructureId right)
        {
            // Static object.Equals handles nulls first: two nulls are equal and one null is not;
            // otherwise the Guid comparison above decides.
            return Equals(left, right);
        }

        public static bool operator !=(InfrastructureId left, InfrastructureId right)
        {
            return !Equals(left, right);
        }
    }
}

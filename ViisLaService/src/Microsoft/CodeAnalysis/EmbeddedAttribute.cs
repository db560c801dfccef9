/*
 * Empty internal sealed attribute in the Microsoft.CodeAnalysis namespace, declaring no members.
 */
using System;

namespace Microsoft.CodeAnalysis;


internal sealed class EmbeddedAttribute: Attribute
{}

/*
 * Removes whole-line shell comments from a script while keeping the shebang. The text is split on
 * \n, lines that match the regex are dropped, and the remaining lines are joined again with \n.
 * One shared instance comes from Get().
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Kvm.Common.DataUploading.Policies.Bases;

namespace Daldario.Viis.Hypervisors.Kvm.Common.DataUploading.Policies;

/// <summary>
/// Data stream policy eliminating comment lines from a bash script text.
/// </summary>
public class UnixShellScriptCommentsEliminationPolicy : DocumentDataStreamPolicyBase
{
    /// <summary>
    /// Matches a line whose first non-blank character is # followed by a non-! character and at
    /// least one more: '  # set up' is removed, while '#!/bin/bash', a bare '#' and 'echo a # b'
    /// stay.
    /// </summary>
    private const string CommentsLinePattern = @"^[\s]*?#[^!].+$";

    private readonly Regex _commentsLineRegex =
        new(CommentsLinePattern, RegexOptions.CultureInvariant);

    private static readonly Lazy<UnixShellScriptCommentsEliminationPolicy> CommentsEleminationPolicy =
        new(() => new UnixShellScriptCommentsEliminationPolicy());

    public static UnixShellScriptCommentsEliminationPolicy Get()
    {
        return CommentsEleminationPolicy.Value;
    }

    private UnixShellScriptCommentsEliminationPolicy()
    {
    }

    protected override string ModifyContent(string originalScriptContent)
    {
        return originalScriptContent
            .Split("\n")
            .Where(scriptLine => !_commentsLineRegex.IsMatch(scriptLine))
            .JoinToString("\n");
    }
}

/*
 * Marks the span in which an action runs. Apply sets IsApplied before the action and clears it
 * afterwards, even when the action throws. The callback receives the context each time the flag
 * actually changes.
 */
using System;

namespace Daldario.Viis.Hypervisors.Core;

public class ProcessingContext
{
    public ProcessingContext(Action<ProcessingContext> onIsAppliedChanged)
    {
        _onIsAppliedChanged = onIsAppliedChanged;
    }

    public void Apply(Action processingAction)
    {
        IsApplied = true;
        try
        {
            processingAction();
        }
        finally
        {
            IsApplied = false;
        }
    }

    public bool IsApplied
    {
        get => _isApplied;
        private set
        {
            // Setting the same value again is ignored, so the callback is not raised twice for one
            // state.
            if (_isApplied == value)
            {
                return;
            }

            _isApplied = value;
            _onIsAppliedChanged(this);
        }
    }

    private readonly Action<ProcessingContext> _onIsAppliedChanged;
    private bool _isApplied;
}

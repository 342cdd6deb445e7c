/*
 * Base for text-entry editors of numeric simulation values. Each assignment to UserInput runs the
 * validator. Valid text is parsed by the subclass into its typed value, while invalid text shows
 * the validator's message and disables Apply.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Jalmenex.STEditor.Infrastructure.Adapters.Validation;

namespace Jalmenex.STEditor.Infrastructure.Adapters.Simulation.ViewModels;

public abstract class NumericVariableEditorViewModel : ObservableRecipient
{
    private string _userInput = string.Empty;
    private readonly IValueValidator _valueValidator;
    protected abstract void UpdateValueByParsing(string value);
    public string WarningMessage { get; private set; } = string.Empty;

    protected NumericVariableEditorViewModel(IValueValidator validator, string variableName)
    {
        _valueValidator = validator;
        VariableName = variableName;
    }
    
    public bool IsFixed { get; set; }
    
    public string UserInput
    {
        get => _userInput;
        set
        {
            // The text is stored even when it is invalid, so the field keeps what was typed while
            // the typed value stays at the last valid one.
            _userInput = value;
            var validationResult = _valueValidator.Validate(value);
            if (validationResult.IsSuccessful)
            {
                UpdateValueByParsing(value);
                IsWarningVisible = false;
            }
            else
            {
                IsWarningVisible = true;
                // Not cleared on success; IsWarningVisible hides it instead.
                WarningMessage = validationResult.Message;
                OnPropertyChanged(nameof(WarningMessage));
            }
            OnPropertyChanged(nameof(IsWarningVisible));
            OnPropertyChanged(nameof(IsApplyEnabled));
        }
    }
    public bool IsWarningVisible { get; set; }

    public bool IsApplyEnabled => !IsWarningVisible;
    public virtual double Width => 275;
    public double Height => 160;
    public virtual double ValueInputWidth => 100;
    public string VariableName { get; set; }
}

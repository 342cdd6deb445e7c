/*
 * Editor for a T# duration held as milliseconds. Setting Value formats it with TimeValueConverter
 * into UserInput, whose setter validates the text and parses it back into milliseconds; typed text
 * follows the same path.
 */
using Jalmenex.STEditor.Infrastructure.Adapters.Converters;
using Jalmenex.STEditor.Infrastructure.Adapters.Validation;

namespace Jalmenex.STEditor.Infrastructure.Adapters.Simulation.ViewModels;

internal sealed class TimeVariableEditorViewModel : NumericVariableEditorViewModel
{
    private readonly TimeValueConverter _converter;
    private uint _value = 0u;

    public TimeVariableEditorViewModel(TimeValueValidator validator, TimeValueConverter converter, string variableName) : base(validator,
        variableName) =>
        _converter = converter;

    public uint Value
    {
        get => _value;
        set
        {
            _value = value;
            UserInput = CreateFormattedUserValue();
            OnPropertyChanged(nameof(UserInput));
        }
    }

    /// <summary>
    /// Runs only after the validator has accepted the text; the converter throws when it finds no
    /// unit.
    /// </summary>
    protected override void UpdateValueByParsing(string value) => _value = _converter.ConvertFromStringToUint(value);

    private string CreateFormattedUserValue() => _converter.ConvertToString(_value);

    public override double Width => 325;
    public override double ValueInputWidth => 150;
}

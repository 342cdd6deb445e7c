/*
 * Editor for a DT# date-time value held as seconds. Setting Value formats it with
 * DateTimeValueConverter into UserInput, whose setter validates the text and parses it back into
 * the stored seconds; typed text takes the same path.
 */
using Jalmenex.STEditor.Infrastructure.Adapters.Converters;
using Jalmenex.STEditor.Infrastructure.Adapters.Validation;

namespace Jalmenex.STEditor.Infrastructure.Adapters.Simulation.ViewModels;

internal sealed class
    DateTimeVariableEditorViewModel : NumericVariableEditorViewModel
{
    private readonly DateTimeValueConverter _converter;
    private uint _value = 0u;

    public DateTimeVariableEditorViewModel(DateTimeValidator validator, DateTimeValueConverter converter, string variableName) :
        base(validator, variableName) =>
        _converter = converter;

    public uint Value
    {
        get => _value;
        set
        {
            _value = value;
            UserInput = CreateFormattedUserValue();
            // Raised here because the UserInput setter does not raise a change for itself.
            OnPropertyChanged(nameof(UserInput));
        }
    }

    protected override void UpdateValueByParsing(string value) => _value = _converter.ConvertFromStringToUint(value);

    private string CreateFormattedUserValue() => _converter.ConvertToString(_value);
    
    public override double Width => 325;
    public override double ValueInputWidth => 150;
}

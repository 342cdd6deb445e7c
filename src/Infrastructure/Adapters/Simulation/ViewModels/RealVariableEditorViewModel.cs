/*
 * Editor for a REAL value; text is parsed and formatted with en-US culture, and the dialog widens
 * for long variable names.
 */
using System.Globalization;
using Jalmenex.STEditor.Infrastructure.Adapters.Validation;

namespace Jalmenex.STEditor.Infrastructure.Adapters.Simulation.ViewModels;

internal sealed class RealVariableEditorViewModel : NumericVariableEditorViewModel
{
    private const int FittedCharactersCount = 20;
    private const int MaxCharactersCount = 25;
    private const int DefaultWidth = 275;
    private const int PixelsPerCharacter = 7;
    private readonly CultureInfo _culture;

    public RealVariableEditorViewModel(RealValueValidator validator, string variableName) : base(validator, variableName)
    {
        _culture = new CultureInfo("en-US");
    }

    private float _value;

    public float Value
    {
        get => _value;
        set
        {
            _value = value;
            UserInput = _value.ToString(_culture);
            OnPropertyChanged(nameof(UserInput));
        }
    }

    protected override void UpdateValueByParsing(string value) =>
        _value = float.Parse(value.Replace(',', '.'), NumberStyles.Any, _culture);

    public override double Width
    {
        get
        {
            // Names of up to 20 characters get a width of 275, and longer ones add 7 per
            // character, capped at 25 characters, so the most is 310.
            var valueLength = VariableName.Length < MaxCharactersCount ? VariableName.Length : MaxCharactersCount;
            return valueLength <= FittedCharactersCount
                ? DefaultWidth
                : DefaultWidth + (valueLength - FittedCharactersCount) * PixelsPerCharacter;
        }
    }
}

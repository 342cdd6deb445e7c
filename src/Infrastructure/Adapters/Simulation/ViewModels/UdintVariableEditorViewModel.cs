/*
 * Editor for a UDINT value held as a uint, using plain decimal text, with a dialog that widens for
 * long variable names.
 */
using Jalmenex.STEditor.Infrastructure.Adapters.Validation;

namespace Jalmenex.STEditor.Infrastructure.Adapters.Simulation.ViewModels;

internal sealed class UdintVariableEditorViewModel : NumericVariableEditorViewModel
{
    private const int FittedCharactersCount = 20;
    private const int MaxCharactersCount = 25;
    private const int DefaultWidth = 275;
    private const int PixelsPerCharacter = 7;
    private uint _value;

    public UdintVariableEditorViewModel(UdintValueValidator validator, string variableName) : base(validator, variableName)
    {
    }

    public uint Value
    {
        get => _value;
        set
        {
            _value = value;
            UserInput = _value.ToString();
            OnPropertyChanged(nameof(UserInput));
        }
    }

    /// <summary>
    /// Runs only after the validator accepts the text; uint.Parse uses the current culture.
    /// </summary>
    protected override void UpdateValueByParsing(string value) => _value = uint.Parse(value);

    public override double Width
    {
        get
        {
            // Names of up to 20 characters get a width of 275, and each further character adds 7,
            // up to 25 characters, so a 22-character name gives 289.
            var valueLength = VariableName.Length < MaxCharactersCount ? VariableName.Length : MaxCharactersCount;
            return valueLength <= FittedCharactersCount
                ? DefaultWidth
                : DefaultWidth + (valueLength - FittedCharactersCount) * PixelsPerCharacter;
        }
    }
}

using FluentValidation;

namespace Plugin.App.Wpf.Validators
{
    /// <summary>
    /// Проверка диапазона количества символов карты
    /// </summary>
    public class RangeCountCharValidator : AbstractValidator<string>
    {
        public RangeCountCharValidator(string pattern)
        {
            // A null value passes in FluentValidation. Anchoring is left to the pattern.
            RuleFor(value => value).Matches(pattern);
        }
    }
}

/*
 * Validates a DataPoint with FluentValidation rules built once in the constructor. Name and
 * Default must be non-empty, Name must not be shared with another entry in the paged collection,
 * and Value and Default must parse according to DataType. The localized messages are read from the
 * dictionary when the validator is constructed.
 */
using FluentValidation;
using System.Linq;
using QualeNia.Language;
using DrvLocalPersister.Shared;

namespace DrvLocalPersister.View.ViewModels {
    public class DataPointValidator : AbstractValidator<DataPoint> {
        public ILanguageDictionary Lang { get; set; }
        public PagedCollection<DataItem<DataPoint>> PagedCollection { get; set; }
        public DataPointValidator(ILanguageDictionary lang, PagedCollection<DataItem<DataPoint>> pagedCollection) {

            Lang = lang;
            PagedCollection = pagedCollection;

            // WithMessage is called in its static extension form and attaches the localized text
            // to the rule built inside the call.
            DefaultValidatorOptions.WithMessage(RuleFor(x => x.Name).NotEmpty(), Lang["NameRequiredTip"]);
            DefaultValidatorOptions.WithMessage(RuleFor(x => x.Default).NotEmpty(), Lang["DefaultValueRequired"]);
            // The candidate name is lowercased and trimmed so it compares against the same
            // normalization applied to collection entries.
            DefaultValidatorOptions.WithMessage(RuleFor(x => x.Name).Must((dp , name) => {

                return IsNameUnique(dp, name?.ToLower()?.Trim());
            }), Lang["NameAlreadyExists"]);
            // Each format check runs only for its DataType, so other types get no format check.
            DefaultValidatorOptions.WithMessage(RuleFor(x => x.Value).Must(BeValidSignedInteger)
                .When(x => x.DataType == Scada.Transport.PayloadType.INT64), Lang["SignedIntegerValueRequired"]);
            DefaultValidatorOptions.WithMessage(RuleFor(x => x.Default).Must(BeValidSignedInteger)
                .When(x => x.DataType == Scada.Transport.PayloadType.INT64),Lang["SignedIntegerValueRequired"]);
            DefaultValidatorOptions.WithMessage(RuleFor(x => x.Value).Must(BeValidFloatingPoint)
                .When(x => x.DataType == Scada.Transport.PayloadType.DOUBLE), Lang["FloatingPointValueRequired"]);
            DefaultValidatorOptions.WithMessage(RuleFor(x => x.Default).Must(BeValidFloatingPoint)
                .When(x => x.DataType == Scada.Transport.PayloadType.DOUBLE), Lang["FloatingPointValueRequired"]);
            DefaultValidatorOptions.WithMessage(RuleFor(x => x.Value).Must(BeValidBoolean)
                .When(x => x.DataType == Scada.Transport.PayloadType.BOOLEAN), Lang["BooleanValueRequired"]);
            DefaultValidatorOptions.WithMessage(RuleFor(x => x.Default).Must(BeValidBoolean)
                .When(x => x.DataType == Scada.Transport.PayloadType.BOOLEAN), Lang["BooleanValueRequired"]);

        }

        /// <summary>
        /// Matches 0, 1, true or false regardless of case, and null or empty passes, so emptiness
        /// is left to the NotEmpty rule, which covers Default only.
        /// </summary>
        bool BeValidBoolean(string arg) {
            if (!string.IsNullOrEmpty(arg)) {
                if (!new string[] { "0", "1" , "true" , "false" }.Contains(arg?.ToLower())) {
                    return false;
                }
            }
            return true;
        }
        bool BeValidFloatingPoint(string arg) {
            if (!string.IsNullOrEmpty(arg) && !double.TryParse(arg, out double x)) {
                return false;
            }
            return true;
        }
        bool BeValidSignedInteger(string arg) {
            // int.TryParse limits accepted text to the 32-bit range, so "2147483648" fails.
            if (!string.IsNullOrEmpty(arg) && !int.TryParse(arg, out int x)) {
                return false;
            }
            return true;
        }

        bool IsNameUnique(DataPoint dataPoint, string name) {

            // Deleted items on the current page are skipped, while items on other pages are
            // counted without that filter.
            var count = PagedCollection.CurrentPageItems.Where(x => !x.IsDeleted).Count(x => x?.Value?.Name?.Trim()?.ToLower() == name);

            count += PagedCollection.NotInCurrentPageItems.Count(x => x.Value.Name?.ToLower()?.Trim() == name);

            // A single match passes and two fail; for example, "Pump" and " pump " both normalize
            // to "pump", which gives a count of 2.
            return count < 2;
        }

    }
}

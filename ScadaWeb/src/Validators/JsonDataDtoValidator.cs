using DocumentStorage.Dto;
using FluentValidation;

namespace Scada.Web.Validators;

/// <summary>
/// A JSON data document to store needs its name and tag.
/// </summary>
public class JsonDataDtoValidator : AbstractValidator<JsonDataDto>
{
    public JsonDataDtoValidator()
    {
        RuleFor(x => x.Name).NotEmpty();
        RuleFor(x => x.Tag).NotEmpty();
    }
}

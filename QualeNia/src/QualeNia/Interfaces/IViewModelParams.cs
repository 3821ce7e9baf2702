/*
 * Carries an array of parameters that can be read or replaced.
 */
namespace QualeNia.Interfaces;



public interface IViewModelParams
{
    object[] Params { get; set; }
}

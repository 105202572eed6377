/*
 * Lets callers install separate validators for the city, postcode and state fields, each a
 * FieldValidationProvider.
 */
namespace Zennetia.SyraLor.Internal
{
    public interface IFieldValidationDelegateProvider
    {
        void setCityIsValidDelegate(FieldValidationProvider func);
        void setPostcodeIsValidDelegate(FieldValidationProvider func);
        void setStateIsValidDelegate(FieldValidationProvider func);
    }
}

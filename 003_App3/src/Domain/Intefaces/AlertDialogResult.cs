/*
 * Possible results of an alert dialog, where Yes is an alias equal to YES.
 */
namespace App3.Domain.Intefaces
{
    public enum AlertDialogResult
    {
        UNKNOWN,
        OK,
        NOK,
        YES,
        NO,
        CANCEL,
        Yes = YES
    }
}

/*
 * Kind of non-working day; Holiday is 0, so an unset value means Holiday.
 */
namespace Ralvenor.Infrastructure.Models
{
    public enum NonWorkDayType
    {
        Holiday,
        Weekend,
        Maintenance
    }
}

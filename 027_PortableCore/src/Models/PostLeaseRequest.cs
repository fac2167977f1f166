namespace Portable.Core.Models
{
}

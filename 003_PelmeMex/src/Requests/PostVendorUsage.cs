/*
 * Lets a VendorUsageLog be posted directly as a request body.
 */
using Newtonsoft.Json;
using Client.REST.Interfaces;
using Newtonsoft.Json.Converters;
using DalraRex;

namespace PelmeMex.Requests
{
    public class PostVendorUsage : VendorUsageLog, IRequest
    {
    }
}

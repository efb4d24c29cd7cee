/*
 * Methods matching the browser's insert, apply and replace commands, each returning an int status.
 */
namespace PluginRevit
{
    interface IController
    {
        int Insert(dynamic data, dynamic options = null);
        int Apply(dynamic data, dynamic options = null);
        int Replace(dynamic data, dynamic options = null);
    }
}

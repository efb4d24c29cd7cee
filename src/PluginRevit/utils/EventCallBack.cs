/*
 * Handler signature that EventHandler.on registers for a named Event.
 */
namespace PluginRevit
{
    public delegate void EventCallBack(Event ev);

    
}

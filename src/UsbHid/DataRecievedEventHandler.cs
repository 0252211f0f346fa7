/*
 * Callback signature for received-data events, passing the sender and a DataRecievedEventArgs.
 */
namespace WatchBPO3.UsbHid
{
    delegate void DataRecievedEventHandler(object sender, DataRecievedEventArgs args);
}

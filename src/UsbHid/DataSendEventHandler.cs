/*
 * Callback signature for data-send events, passing the sender and a DataSendEventArgs.
 */
namespace WatchBPO3.UsbHid
{
    delegate void DataSendEventHandler(object sender, DataSendEventArgs args);
}

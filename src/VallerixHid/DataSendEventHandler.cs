namespace WatchBPO3.VallerixHid
{
    delegate void DataSendEventHandler(object sender, DataSendEventArgs args);
}

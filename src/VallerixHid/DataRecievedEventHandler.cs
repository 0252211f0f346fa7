namespace WatchBPO3.VallerixHid
{
    delegate void DataRecievedEventHandler(object sender, DataRecievedEventArgs args);
}

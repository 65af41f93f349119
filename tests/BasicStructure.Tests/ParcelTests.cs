/*
 * Exercises the parcel service on a freshly configured terminal. Each test gets boxes by scanning
 * a simulated controller port, then stores parcels whose items point at those boxes. The first
 * test checks reads, change tracking and the cleanup deletes. The second checks lookup by customer
 * code. Parcels are built in memory by one helper, so later changes to the same object plus an
 * Update call show what gets written back. A second class checks the colour and display rotation
 * conversions.
 */
using LuggageBox.BasicStructure.Entities;
using LuggageBox.BasicStructure.Enums;
using LuggageBox.BasicStructure.Interfaces;

namespace BasicStructure.Tests;

public class ParcelTests
{
    /// <summary>
    /// Builds an unsaved parcel whose numbers come from the code: "111" gives ParcelNumber "P-111"
    /// and CourierCode "K-111". It adds one item per tuple, each pointing back at the parcel's Id.
    /// With no tuples the parcel has no items. The delivery window runs from today to today plus
    /// three days, which the byBox assertion reads back.
    /// </summary>
    private static Parcel NewParcel(string code, params (Guid BoxId, ParcelItemStatusEnum Status)[] items)
    {
        var parcel = new Parcel { Id = Guid.NewGuid(), ParcelNumber = $"P-{code}", CustomerCode = code, StartDeliveryAt = DateTime.Today, EndDeliveryAt = DateTime.Today.AddDays(3) };
        parcel.ParcelItems = items.Select(i => new ParcelItem { Id = Guid.NewGuid(), ParcelId = parcel.Id, BoxId = i.BoxId, CourierCode = $"K-{code}", Status = i.Status }).ToList();
        return parcel;
    }

    [Fact]
    public async Task Parcels_AreCreatedUpdatedReadAndDeleted()
    {
        // A fresh port keeps earlier tests' simulated locks off this bus. Ordering by number makes
        // boxes[0] box 1, which the BoxNumber assertion relies on.
        var port = Terminal.NewPort();
        using var terminal = new Terminal($"{port}:1:3");
        await terminal.ConfigureAsync(port);
        var parcels = terminal.Get<IParcelService>();
        var boxes = (await terminal.Get<IBoxService>().GetAll()).OrderBy(b => b.Number).ToList();
        var first = NewParcel("111", (boxes[0].Id, ParcelItemStatusEnum.ReadyToPickUp));
        var second = NewParcel("222", (boxes[1].Id, ParcelItemStatusEnum.ReadyToPickUp));
        var third = NewParcel("333", (boxes[2].Id, ParcelItemStatusEnum.ReadyToPickUp));

        // Three different create paths are used. Only the second (at creation) and the first
        // (through the later Update) are marked as changed, so the third is the one
        // DeleteNotChangedParcels is expected to remove.
        Assert.True(await parcels.CreateParcel(first));
        Assert.True(await parcels.InsertOrUpdate(second, markAsChanged: true));
        Assert.True(await parcels.CreateParcelBase(third));
        first.ParcelNumber = "P-changed";
        first.ParcelItems[0].Status = ParcelItemStatusEnum.Received;
        Assert.True(await parcels.Update(first, markAsChanged: true));

        var byBox = await parcels.GetParcelByBoxId(boxes[0].Id);
        Assert.Equal(("P-changed", DateTime.Today.AddDays(3)), (byBox.ParcelNumber, byBox.EndDeliveryAt));
        // NewParcel never sets BoxNumber, so the 1 comes from the service resolving the item's
        // box.
        Assert.Equal((1, ParcelItemStatusEnum.Received), (byBox.ParcelItems.Single().BoxNumber, byBox.ParcelItems.Single().Status));
        Assert.Equal(3, (await parcels.GetAllParcels()).Count());
        // Order() is applied because the service's result order is not part of what is checked.
        Assert.Equal(new[] { "P-222", "P-changed" }, (await parcels.GetAllChangedParcels()).Select(p => p.ParcelNumber).Order());
        var item = await parcels.GetParcelItemByBoxId(boxes[1].Id);
        item.Descriptions = "fragile";
        Assert.True(await parcels.UpdateParcelItem(item));
        Assert.Equal("fragile", (await parcels.GetParcelItemByBoxId(boxes[1].Id)).Descriptions);

        // After DeleteFinishedParcels the first parcel still exists, but its only item, the one
        // set to Received, is gone.
        Assert.True(await parcels.DeleteFinishedParcels());
        Assert.Empty((await parcels.GetAllParcels()).Single(p => p.Id == first.Id).ParcelItems);
        Assert.True(await parcels.DeleteNotChangedParcels());
        Assert.Equal(new[] { first.Id, second.Id }.Order(), (await parcels.GetAllParcels()).Select(p => p.Id).Order());
        Assert.True(await parcels.DeleteParcel(first.Id));
        // By now only the second parcel remains, so passing the full list leaves no parcels and
        // nothing marked as changed.
        Assert.True(await parcels.DeleteSyncedParcels(await parcels.GetAllParcels()));
        Assert.Empty(await parcels.GetAllParcels());
        Assert.Empty(await parcels.GetAllChangedParcels());
    }

    [Fact]
    public async Task RecognizeCustomerCode_AnswersOnlyWhenEveryItemIsReadyToPickUp()
    {
        var port = Terminal.NewPort();
        using var terminal = new Terminal($"{port}:1:2");
        await terminal.ConfigureAsync(port);
        var parcels = terminal.Get<IParcelService>();
        var boxes = (await terminal.Get<IBoxService>().GetAll()).OrderBy(b => b.Number).ToList();
        // Both parcels with items use the same two boxes. The customers have all items ready, one
        // item canceled, and no items at all. Only "ready" is expected to be recognized, so an
        // empty item list counts as not ready.
        await parcels.CreateParcel(NewParcel("ready", (boxes[0].Id, ParcelItemStatusEnum.ReadyToPickUp), (boxes[1].Id, ParcelItemStatusEnum.ReadyToPickUp)));
        await parcels.CreateParcel(NewParcel("partly", (boxes[0].Id, ParcelItemStatusEnum.ReadyToPickUp), (boxes[1].Id, ParcelItemStatusEnum.Canceled)));
        await parcels.CreateParcel(NewParcel("empty"));

        var recognized = await parcels.RecognizeCustomerCode("ready");

        Assert.Equal(new[] { 1, 2 }, recognized.ParcelItems.Select(i => i.BoxNumber).Order());
        Assert.Null(await parcels.RecognizeCustomerCode("partly"));
        Assert.Null(await parcels.RecognizeCustomerCode("empty"));
        Assert.Null(await parcels.RecognizeCustomerCode("unknown"));
    }
}

public class ModelTests
{
    [Fact]
    public void ColourAndRotationModels_ConvertTheirValues()
    {
        var orange = new LuggageBox.BasicStructure.Entities.RgbColorModel(255, 128, 0);

        // 255, 128, 0 becomes uppercase two-digit hex per channel, "#FF8000"; parsing "#0A141E"
        // goes the other way to 10, 20, 30.
        Assert.Equal("#FF8000", orange.ToHex());
        Assert.Equal((255, 128, 0), (orange.ToColor().R, orange.ToColor().G, orange.ToColor().B));
        var parsed = LuggageBox.BasicStructure.Entities.RgbColorModel.FromHex("#0A141E");
        Assert.Equal((10, 20, 30), (parsed.Red, parsed.Green, parsed.Blue));
        // The test pins the Left rotation's lowercase side name and its literal matrix string;
        // Unknown has no matrix at all.
        Assert.Equal(("left", "0 -1 1 1 0 0 0 0 1"), (new DisplayRotationModel(RotationSideEnum.Left).SideName, new DisplayRotationModel(RotationSideEnum.Left).Matrix));
        Assert.Equal("normal", new DisplayRotationModel(RotationSideEnum.Normal).SideName);
        Assert.Null(new DisplayRotationModel(RotationSideEnum.Unknown).Matrix);
    }
}

/*
 * Checks the stack service. Stacks are built from a simulated controller scan, then read,
 * renumbered, rewritten and deleted, along with their light ranges and generated demo layouts. The
 * configurator creates stacks, boxes and locks from the port spec, and the tests compare service
 * reads against that layout. One test reads the StacksLight table directly through the SQLite
 * repository. Deleting a stack is expected to remove its boxes but keep its locks, which then
 * count as unused.
 */
using LuggageBox.BasicStructure.DataAccess.Controller;
using LuggageBox.BasicStructure.Entities;
using LuggageBox.BasicStructure.Entities.Enums;
using LuggageBox.BasicStructure.Interfaces;

namespace BasicStructure.Tests;

public class StackTests
{
    [Fact]
    public async Task Stacks_AreCreatedReadRenumberedAndDeleted()
    {
        var port = Terminal.NewPort();
        // This spec is expected to give one stack of three boxes; the count is checked on the
        // master stack below.
        using var terminal = new Terminal($"{port}:1:3");
        var stacks = terminal.Get<IStackService>();
        await terminal.ConfigureAsync(port);
        var boxStack = Assert.Single(await stacks.GetAll());
        var box = await terminal.Get<IBoxService>().GetByNumber(1);
        // Marking box 1 as master makes its stack the one GetMasterStackBase and GetMasterStack
        // return, not the new stack created below.
        box.IsMaster = true;
        await terminal.Get<IBoxService>().Update(box);
        var stack = new StackBase { Id = Guid.NewGuid(), Number = 7, Description = "new", OrderBy = 2, Type = 1 };

        Assert.True(await stacks.Create(stack));
        // No light config is created explicitly, so creating the stack must also create one.
        Assert.NotNull(await stacks.GetStackLightConfigByStackId(stack.Id));
        stack.Description = "changed";
        Assert.True(await stacks.Update(stack));
        Assert.True(await stacks.UpdateStackNumber(stack.Id, 8));
        // Renumbering an unknown Id returns false instead of throwing.
        Assert.False(await stacks.UpdateStackNumber(Guid.NewGuid(), 9));
        var read = await stacks.GetById(stack.Id);
        Assert.Equal(("changed", 8), (read!.Description, read.Number));
        Assert.Equal(2, (await stacks.GetAll()).Count());
        Assert.Equal(boxStack.Id, (await stacks.GetByBoxId(box.Id))!.Id);
        Assert.Equal(boxStack.Id, (await stacks.GetMasterStackBase())!.Id);
        Assert.Equal(3, (await stacks.GetMasterStack())!.Boxes!.Count);

        // Deleting the scanned stack removes all its boxes, while its three locks stay stored and
        // are reported as not used.
        Assert.True(await stacks.Delete(boxStack.Id));
        Assert.Null(await stacks.GetById(boxStack.Id));
        Assert.Empty(await terminal.Get<IBoxService>().GetAll());
        Assert.Equal(3, (await terminal.Get<ILockService>().GetNotUsedLockList()).Count());
    }

    [Fact]
    public async Task GetStructure_WrittenBackByUpdateStructure_KeepsTheWholeLayout()
    {
        var port = Terminal.NewPort();
        // Two entries on one port are expected to give a stack of two boxes and one of three, with
        // box numbers 1 to 5 across both.
        using var terminal = new Terminal($"{port}:1:2;{port}:2:3");
        var stacks = terminal.Get<IStackService>();
        await terminal.ConfigureAsync(port);
        var structure = (await stacks.GetStructure()).ToList();
        // Only the first stack's type changes before writing back. The second keeps
        // StackType.Default. Lights, boxes, and one lock per box with its controller must all
        // survive the round trip.
        structure[0].Type = 5;

        Assert.True(await stacks.UpdateStructure(structure));

        var written = (await stacks.GetAllWithLight()).OrderBy(s => s.Number).ToList();
        Assert.Equal(new[] { 5, StackType.Default }, written.Select(s => s.Type));
        Assert.All(written, s => Assert.NotNull(s.StackLight));
        Assert.Equal(new[] { 2, 3 }, written.Select(s => s.Boxes!.Count));
        Assert.All(written.SelectMany(s => s.Boxes!), b => Assert.NotNull(Assert.Single(b.Locks!).Controller));
        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, (await stacks.GetSimplifiedStructure()).ListBoxes!.Select(b => b.BoxNumber).Order());
    }

    [Fact]
    public async Task UpdateStackStructure_ReplacesTheStacksBoxesAndKeepsItsType()
    {
        var port = Terminal.NewPort();
        using var terminal = new Terminal($"{port}:1:3");
        var stacks = terminal.Get<IStackService>();
        await terminal.ConfigureAsync(port);
        // The single scanned stack is cut down to its first box and its light is nulled.
        // Afterwards the table still holds one light row, so a null StackLight on update leaves
        // the stored one in place.
        var stack = (await stacks.GetStructure()).Single();
        var kept = stack.Boxes![0];
        stack.Boxes = new List<Box> { kept };
        stack.Description = "one box";
        stack.StackLight = null;

        Assert.True(await stacks.Update(stack));

        var read = await stacks.GetById(stack.Id);
        Assert.Equal(("one box", StackType.Default), (read!.Description, read.Type));
        Assert.Equal(kept.Locks!.Single().Id, Assert.Single(Assert.Single(read.Boxes!).Locks!).Id);
        Assert.Equal(1, await terminal.Get<ISqLiteRepository>().GetOneAsync<long>("SELECT COUNT(*) FROM StacksLight"));
    }

    [Fact]
    public async Task StackLightRanges_AreCreatedReadAndUpdated()
    {
        using var terminal = new Terminal();
        var stacks = terminal.Get<IStackService>();
        var light = new StackLightModel(Guid.NewGuid());

        Assert.True(await stacks.CreateStackLightConfig(light));
        light.StartRange = 10;
        Assert.True(await stacks.UpdateStackLightConfig(light));
        Assert.Equal(10, (await stacks.GetStackLightConfigByStackId(light.StackId))!.StartRange);
        // A fresh model for the same stack replaces the ranges: its default StartRange 0
        // overwrites 10, EndRange 20 and Enabled false are stored, and the row keeps its original
        // Id.
        Assert.True(await stacks.UpdateStackLightConfigByStackId(new StackLightModel(light.StackId) { EndRange = 20, Enabled = false }));

        var read = await stacks.GetStackLightConfigByStackId(light.StackId);
        Assert.Equal((light.Id, 0, 20, false), (read!.Id, read.StartRange, read.EndRange, read.Enabled));
        // A null light config is rejected with false.
        Assert.False(await stacks.CreateStackLightConfig(null!));
    }

    [Fact]
    public async Task GeneratedLayouts_ReplaceTheStructure()
    {
        using var terminal = new Terminal();
        var stacks = terminal.Get<IStackService>();

        // The fixed layout gives five stacks of 10, 10, 6, 10 and 7 boxes, with stack 3 as master.
        Assert.True(await stacks.CreateHardcodeFakeStructure());
        var hardcoded = (await stacks.GetAll()).OrderBy(s => s.Number).ToList();
        Assert.Equal(new[] { 10, 10, 6, 10, 7 }, hardcoded.Select(s => s.Boxes!.Count));
        Assert.Equal(3, (await stacks.GetMasterStack())!.Number);

        // With 3, {2, 3} and 12, each stack's box sizes are expected to sum to 12, with stack 2 as
        // master, the master box numbered 0 and every box number distinct.
        Assert.True(await stacks.CreateFakeStructure(3, new List<int> { 2, 3 }, 12));
        var byHeight = (await stacks.GetAll()).OrderBy(s => s.Number).ToList();
        Assert.All(byHeight, s => Assert.Equal(12, s.Boxes!.Sum(b => b.Size)));
        Assert.Equal(2, (await stacks.GetMasterStack())!.Number);
        Assert.Equal(0, byHeight.SelectMany(s => s.Boxes!).Single(b => b.IsMaster).Number);
        Assert.Equal(byHeight.Sum(s => s.Boxes!.Count), byHeight.SelectMany(s => s.Boxes!).Select(b => b.Number).Distinct().Count());

        // The width-based overload is expected to give eight rows when grouped by stack and
        // OrderBy. Each row's box widths sum to 4, and again no box number repeats.
        Assert.True(await stacks.CreateFakeStructure(2, new List<int> { 2 }, new List<int> { 1, 2 }, 10, 4));
        var byWidth = (await stacks.GetAll()).SelectMany(s => s.Boxes!).GroupBy(b => (b.StackId, b.OrderBy)).ToList();
        Assert.Equal(8, byWidth.Count);
        Assert.All(byWidth, row => Assert.Equal(4, row.Sum(b => b.Width)));
        Assert.Equal(byWidth.Sum(row => row.Count()), byWidth.SelectMany(row => row).Select(b => b.Number).Distinct().Count());
    }
}

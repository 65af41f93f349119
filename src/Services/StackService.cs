/*
 * Manages stacks of boxes, with their locks, controllers and per-stack light settings, by
 * coordinating six data controllers and a box service. Readers load stack rows, then rebuild each
 * stack by listing its boxes by stack Id and fetching every box through the box service; the
 * structure readers also attach each stack's light row. Writers either change one stack, or, in
 * UpdateStructure and the fake builders, clear all six stores and rebuild them stack by stack,
 * writing each box before its locks and one light row per stack. The single-stack mutators log
 * failures and return false, while most readers and all rebuilders log and rethrow.
 */
using LuggageBox.BasicStructure.DataAccess.Controller;
using LuggageBox.BasicStructure.Entities;
using LuggageBox.BasicStructure.Entities.Enums;
using LuggageBox.BasicStructure.Helpers;
using LuggageBox.BasicStructure.Interfaces;
using Serilog;

namespace LuggageBox.BasicStructure.Services
{
    /// <summary>
    /// The class keeps no state beyond the injected stores. Each call reads fresh data, and nothing
    /// here caches results or coordinates concurrent calls.
    /// </summary>
    public class StackService : IStackService
    {
        /// <summary>
        /// An expression-bodied static property, so every use calls ForContext on whatever global
        /// Serilog logger is configured at that moment, rather than capturing one when the class
        /// loads.
        /// </summary>
        private static Serilog.ILogger Logger => Log.Logger.ForContext<StackService>();

        /// <summary>
        /// The data controllers are used directly for every read and write. The only exception is
        /// full box loading in GetById, which goes through _boxService.
        /// </summary>
        private readonly StacksDataController _stacksDataController;
        private readonly BoxesDataController _boxesDataController;
        private readonly LocksDataController _locksDataController;
        private readonly ControllersDataController _controllersDataController;
        private readonly BoxInfoDetailsDataController _boxInfoDetailsDataController;
        private readonly StackLightDataController _stackLightDataController;
        private readonly IBoxService _boxService;

        /// <summary>
        /// The dependencies are stored without null checks. A missing one surfaces as an exception
        /// only when a method first uses it, and most methods then log it.
        /// </summary>
        public StackService(IBoxService boxService, StacksDataController stacksDataController, StackLightDataController stackLightDataController, BoxesDataController boxesDataController, LocksDataController locksDataController, BoxInfoDetailsDataController boxInfoDetailsDataController, ControllersDataController controllersDataController)
        {
            _boxService = boxService;
            _stacksDataController = stacksDataController;
            _stackLightDataController = stackLightDataController;
            _boxesDataController = boxesDataController;
            _locksDataController = locksDataController;
            _boxInfoDetailsDataController = boxInfoDetailsDataController;
            _controllersDataController = controllersDataController;
        }
        public async Task<bool> Create(StackBase stack)
        {
            try
            {
                // A null stack is rejected before any store is touched.
                if (stack == null) return false;
                var res = await _stacksDataController.CreateAsync(stack);
                // A light row is created only after the stack insert reports success, and its
                // outcome is not part of the result. True can come back even if light creation
                // returned false, while an exception here turns the result into false after the
                // stack row already exists.
                if (res)
                    await _stackLightDataController.CreateAsync(new StackLightModel(stack.Id));

                return res;
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                return false;
            }
        }

        public async Task<bool> Delete(Guid stackId)
        {
            try
            {
                // Any exception is logged and reported as false, the same value an unsuccessful
                // delete returns.
                return await _stacksDataController.DeleteAsync(stackId);
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                return false;
            }
        }

        public async Task<bool> Update(StackBase stack)
        {
            try
            {
                // Only the stack row itself is written. Boxes, locks and light settings are left
                // untouched; the StackStructure overload below rewrites those.
                return await _stacksDataController.UpdateAsync(stack);
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                return false;
            }
        }

        public async Task<bool> Update(StackStructure stack)
        {
            try
            {
                // All locks and boxes of this stack are removed before anything is written, so
                // boxes or locks left out of the input do not survive. Locks go first, ahead of
                // the boxes they belong to.
                var res = await _locksDataController.RemoveAllFromStack(stack.Id);
                res |= await _boxesDataController.RemoveByStackId(stack.Id);
                // The stack row is built from the plain fields only. Boxes and the light setting
                // are written separately below.
                res |= await _stacksDataController.InsertOrUpdateAsync(new StackBase()
                {
                    Id = stack.Id,
                    Description = stack.Description,
                    Number = stack.Number,
                    Options = stack.Options,
                    OrderBy = stack.OrderBy,
                    Type = stack.Type
                });
                // At this point res is true if any removal or the stack upsert succeeded. From
                // here on, each box and lock upsert is ANDed in, so a single failed insert turns
                // the result false.
                // Each box keeps its own StackId from the input. Boxes that point at another stack
                // are written there, even though that stack's old boxes were not removed.
                foreach (var box in stack.Boxes)
                {
                    res &= await _boxesDataController.InsertOrUpdateAsync(new Box()
                    {
                        Id = box.Id,
                        Deviation = box.Deviation,
                        Disable = box.Disable,
                        Number = box.Number,
                        Size = box.Size,
                        Width = box.Width,
                        Status = box.Status,
                        Temperature = box.Temperature,
                        Type = box.Type,
                        DesireTemperature = box.DesireTemperature,
                        IsMaster = box.IsMaster,
                        OrderBy = box.OrderBy,
                        StackId = box.StackId,
                        OpenTime = box.OpenTime
                    });
                    // Each lock keeps the BoxId and ControllerId given in the input rather than
                    // being forced to the enclosing box. Unlike UpdateStructure, a Controller
                    // object carried on the lock is not written here.
                    foreach (var itemLock in box.Locks)
                    {
                        res &= await _locksDataController.InsertOrUpdateAsync(new Lock()
                        {
                            Id = itemLock.Id,
                            Disable = itemLock.Disable,
                            BoxId = itemLock.BoxId,
                            ControllerId = itemLock.ControllerId,
                            HardwareId = itemLock.HardwareId
                        });
                    }
                }

                // When no light config is given and the stack has none yet, a fresh default light
                // row is upserted under a new Id.
                if (stack.StackLight != null)
                    await _stackLightDataController.InsertOrUpdateAsync(stack.StackLight);
                else if (await _stackLightDataController.GetByStackIdAsync(stack.Id) == null)
                {
                    await _stackLightDataController.InsertOrUpdateAsync(new StackLightModel()
                    {
                        Id = Guid.NewGuid(),
                        Enabled = true,
                        StartRange = 0,
                        EndRange = 0,
                        StackId = stack.Id,
                    });
                }
                // The light writes above do not feed into res, so the returned value reflects only
                // the removals and the stack, box and lock writes.
                Logger.Here().Information("InsertOrUpdateAsync");
                return res;
            }
            catch (Exception e)
            {
                // Removals and writes that finished before the exception are not undone here. The
                // caller gets false with the stack possibly half rewritten.
                Logger.Here().Error(e, e.Message);
                return false;
            }

        }

        public async Task<bool> UpdateStackNumber(Guid stackId, int newNumber)
        {
            try
            {
                // Existence is checked through GetById, which also loads every box of the stack
                // through the box service. A missing stack gives false. An exception rethrown by
                // GetById is caught below and also becomes false.
                var stack = await GetById(stackId);
                if (stack == null)
                    return false;

                return await _stacksDataController.UpdateStackNumberAsync(stackId, newNumber);
            }
            catch (Exception e)
            {
                Logger.Here().Error(e, e.Message);
                return false;
            }
        }

        public async Task<IEnumerable<BoxesStack>> GetAll()
        {
            try
            {
                // A null from the store is passed on as null, not as an empty list.
                var res = await _stacksDataController.GetAllAsync();
                if (res == null) return null;
                var boxesStackList = new List<BoxesStack>();
                foreach (var stack in res)
                {
                    // Each stack is reloaded through GetById, which fetches the stack row again
                    // and then one box per call. For example, 3 stacks of 10 boxes cost 1 + 3 × (2
                    // + 10) = 37 store and service calls. A stack that vanished in between yields
                    // null, and that null is added to the list.
                    var boxesStack = await GetById(stack.Id);
                    boxesStackList.Add(boxesStack);
                }
                return boxesStackList;
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }


        public async Task<SimplifiedStructure> GetSimplifiedStructure()
        {
            try
            {
                // Boxes are read across all stacks at once, so the result has no stack grouping
                // and includes master boxes too. In the fake layouts their Number is 0.
                var listBoxes = await _boxesDataController.GetAllAsync();

                if (listBoxes == null)
                    return null;

                var boxesList = new SimplifiedStructure()
                {
                    ListBoxes = new List<SimplifiedBox>()
                };
                foreach (var box in listBoxes)
                {
                    // Only Id and Number are kept, in the order the store returned the boxes.
                    boxesList.ListBoxes.Add(new SimplifiedBox()
                    {
                        BoxId = box.Id,
                        BoxNumber = box.Number,
                    });
                }
                return boxesList;
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }

        public async Task<BoxesStack> GetMasterStack()
        {
            try
            {
                // Which stack counts as master is decided by the store. The stack is then reloaded
                // in full, boxes included, through GetById.
                var masterStackBase = await _stacksDataController.GetMasterStack();
                if (masterStackBase == null)
                    return null;

                return await GetById(masterStackBase.Id);
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }

        public async Task<StackBase> GetMasterStackBase()
        {
            try
            {
                // Returns just the stack row, without boxes. It is the cheap counterpart of
                // GetMasterStack.
                return await _stacksDataController.GetMasterStack();
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }

        public async Task<BoxesStack> GetById(Guid stackId)
        {
            try
            {
                var stack = await _stacksDataController.GetByIdAsync(stackId);
                if (stack == null) return null;
                // Box order follows the store's result for this stack. Each entry is then
                // refetched through the box service, and whatever the service returns is added as
                // is.
                var boxesRes = await _boxesDataController.GetByStackIdAsync(stack.Id);
                var boxes = new List<Box>();
                foreach (var item in boxesRes)
                {
                    var boxItem = await _boxService.GetById(item.Id);
                    boxes.Add(boxItem);
                }
                // The result carries no light data. GetAllWithLight and GetStructure look that up
                // separately and attach it.
                return new BoxesStack()
                {
                    Id = stack.Id,
                    Description = stack.Description,
                    Number = stack.Number,
                    OrderBy = stack.OrderBy,
                    Boxes = boxes,
                    Type = stack.Type,
                    Options = stack.Options
                };
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }

        public async Task<StackBase> GetByBoxId(Guid boxId)
        {
            // There is no try/catch here, so store exceptions reach the caller unlogged.
            return await _stacksDataController.GetByBoxIdAsync(boxId);
        }

        #region StackLight Config

        public async Task<bool> CreateStackLightConfig(StackLightModel stackLight)
        {
            // A null model returns false without a store call. Other failures are neither caught
            // nor logged here.
            if (stackLight == null) return false;
            return await _stackLightDataController.CreateAsync(stackLight);
        }

        public async Task<StackLightModel> GetStackLightConfigByStackId(Guid stackId)
        {
            try
            {
                return await _stackLightDataController.GetByStackIdAsync(stackId);
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }

        public async Task<bool> UpdateStackLightConfig(StackLightModel stackLight)
        {
            try
            {
                // Hands the model to the store's plain update. The ByStackId variant below uses
                // the store's by-stack update instead, and how each one picks the row is up to the
                // store.
                return await _stackLightDataController.UpdateAsync(stackLight);
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }

        public async Task<bool> UpdateStackLightConfigByStackId(StackLightModel stackLight)
        {
            try
            {
                return await _stackLightDataController.UpdateByStackIdAsync(stackLight);
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }

        #endregion

        public async Task<IEnumerable<BoxesStackLightExt>> GetAllWithLight()
        {
            try
            {
                var res = await _stacksDataController.GetAllAsync();
                if (res == null) return null;
                var boxesStackList = new List<BoxesStackLightExt>();
                foreach (var stack in res)
                {
                    var boxesStack = await GetById(stack.Id);
                    // The light row is attached only when one exists. Otherwise StackLight stays
                    // as the wrapper's constructor left it.
                    var boxesStackLightExt = new BoxesStackLightExt(boxesStack);
                    var stackLight = await _stackLightDataController.GetByStackIdAsync(stack.Id);
                    if (stackLight != null)
                        boxesStackLightExt.StackLight = stackLight;

                    boxesStackList.Add(boxesStackLightExt);
                }
                return boxesStackList;
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }

        public async Task<IEnumerable<StackStructure>> GetStructure()
        {
            try
            {
                var res = await _stacksDataController.GetAllAsync();
                if (res == null) return null;
                var boxesStackList = new List<StackStructure>();
                foreach (var stack in res)
                {
                    var boxesStack = await GetById(stack.Id);
                    // The output has the same element type that UpdateStructure and
                    // Update(StackStructure) accept. Each stack costs the GetById calls plus one
                    // light lookup.
                    var stackStructure = new StackStructure(boxesStack);
                    var stackLight = await _stackLightDataController.GetByStackIdAsync(stack.Id);
                    if (stackLight != null)
                        stackStructure.StackLight = stackLight;

                    boxesStackList.Add(stackStructure);
                }
                return boxesStackList;
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }

        public async Task<bool> UpdateStructure(List<StackStructure> structure)
        {
            try
            {
                // All six stores are cleared before anything is written. If a later write throws,
                // nothing is restored and the exception is rethrown after logging. An empty list
                // leaves every store empty and returns true, while a null list fails at the loop
                // after the stores were already cleared.
                await _stackLightDataController.RemoveAll();
                await _locksDataController.RemoveAll();
                await _stacksDataController.RemoveAll();
                await _boxInfoDetailsDataController.RemoveAll();
                await _boxesDataController.RemoveAll();
                await _controllersDataController.RemoveAll();

                foreach (var item in structure)
                {
                    await _stacksDataController.InsertOrUpdateAsync(new StackBase()
                    {
                        Id = item.Id,
                        Description = item.Description,
                        Number = item.Number,
                        Options = item.Options,
                        OrderBy = item.OrderBy,
                        Type = item.Type
                    });
                    foreach (var box in item.Boxes)
                    {
                        // Each box keeps the StackId given in the input, so it is written under
                        // that stack even when it is listed under a different item.
                        await _boxesDataController.InsertOrUpdateAsync(new Box()
                        {
                            Id = box.Id,
                            Deviation = box.Deviation,
                            Disable = box.Disable,
                            Number = box.Number,
                            Size = box.Size,
                            Width = box.Width,
                            Status = box.Status,
                            Temperature = box.Temperature,
                            Type = box.Type,
                            DesireTemperature = box.DesireTemperature,
                            IsMaster = box.IsMaster,
                            OrderBy = box.OrderBy,
                            StackId = box.StackId,
                            OpenTime = box.OpenTime
                        });
                        foreach (var itemLock in box.Locks)
                        {
                            // A controller is written once for every lock that carries it, and
                            // only when the lock has a Controller object. The controller is
                            // written before the lock that references it by ControllerId.
                            if (itemLock.Controller != null)
                            {
                                await _controllersDataController.InsertOrUpdateAsync(new Controller()
                                {
                                    Id = itemLock.Controller.Id,
                                    BoundRate = itemLock.Controller.BoundRate,
                                    FirmwareVersion = itemLock.Controller.FirmwareVersion,
                                    PortName = itemLock.Controller.PortName,
                                    SlaveId = itemLock.Controller.SlaveId,
                                    HardwareVersion = itemLock.Controller.HardwareVersion,
                                    SerialNumber = itemLock.Controller.SerialNumber,
                                    SoftwareVersion = itemLock.Controller.SoftwareVersion,
                                    IsWorking = itemLock.Controller.IsWorking
                                });
                            }

                            await _locksDataController.InsertOrUpdateAsync(new Lock()
                            {
                                Id = itemLock.Id,
                                Disable = itemLock.Disable,
                                BoxId = itemLock.BoxId,
                                ControllerId = itemLock.ControllerId,
                                HardwareId = itemLock.HardwareId
                            });
                        }
                    }

                    // Every stack gets a light row. Because all light rows were removed above, a
                    // missing StackLight always leads to a fresh default row, with no existing-row
                    // check as in Update(StackStructure).
                    if (item.StackLight != null)
                        await _stackLightDataController.InsertOrUpdateAsync(item.StackLight);
                    else
                    {
                        await _stackLightDataController.InsertOrUpdateAsync(new StackLightModel()
                        {
                            Id = Guid.NewGuid(),
                            Enabled = true,
                            StartRange = 0,
                            EndRange = 0,
                            StackId = item.Id,
                        });
                    }


                }
                // The individual upsert results are ignored. Only an exception, which is rethrown,
                // signals failure.
                return true;
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }
        

        public async Task<bool> CreateFakeStructure(int countStacks, List<int> availableSizesHeight, int maxHeight)
        {
            try
            {
                await _stackLightDataController.RemoveAll();
                await _locksDataController.RemoveAll();
                await _stacksDataController.RemoveAll();
                await _boxInfoDetailsDataController.RemoveAll();
                await _boxesDataController.RemoveAll();
                await _controllersDataController.RemoveAll();

                // The box number runs across all stacks instead of restarting per stack. For
                // example, if stack 1 gets 4 boxes, they take Numbers 1–4 and stack 2 continues at
                // 5.
                var realBoxNumber = 1;

                for (var stackNumber = 1; stackNumber <= countStacks; stackNumber++)
                {
                    var stack = new StackBase()
                    {
                        Id = Guid.NewGuid(),
                        Description = "Fake Creation",
                        Number = stackNumber,
                        Options = "{}",
                        OrderBy = stackNumber,
                        Type = StackType.Default
                    };

                    await _stacksDataController.InsertOrUpdateAsync(stack);
                        
                    // Each stack gets its own controller with SlaveId equal to the stack number,
                    // and every lock in that stack points at it.
                    var controller = new Controller()
                    {
                        Id = Guid.NewGuid(),
                        BoundRate = 115200,
                        FirmwareVersion = 101,
                        PortName = "/dev/fake_port",
                        SlaveId = stack.Number,
                        HardwareVersion = 1,
                        SoftwareVersion = 1,
                        SerialNumber = 1,
                        IsWorking = true
                    };

                    await _controllersDataController.InsertOrUpdateAsync(controller);
                        
                        
                    // The master stack is the one after the integer half of the count. With
                    // countStacks 5, 5 / 2 + 1 = 3; with 4 it is 3; with 1 it is 1. With
                    // countStacks 0 or less, the loop does not run and only the clearing happens.
                    if (stackNumber == (countStacks / 2) + 1)
                    {
                        var masterBoxNumber = 2;

                        // The other boxes fill maxHeight minus the master's height of 6, and 6 is
                        // then inserted at index 1, so the master is the second box. With
                        // maxHeight 18 and sizes {2, 4}, a fill of [4, 4, 2, 2] becomes [4, 6, 4,
                        // 2, 2]. maxHeight must exceed 6: at exactly 6 the fill is empty and
                        // Insert(1, …) throws, and below 6 the fallback in GenerateSizesForBoxIn
                        // throws on a negative count.
                        var newRandomSizesForStack =
                            GenerateSizesForBoxIn(availableSizesHeight, maxHeight - 6);
                        
                        newRandomSizesForStack.Insert(masterBoxNumber-1, 6);

                        for (var boxNumber = 1; boxNumber <= newRandomSizesForStack.Count; boxNumber++)
                        {

                            // The master box gets Number 0 and IsMaster true, while OrderBy still
                            // follows its position, so its OrderBy is 2.
                            var box = new Box()
                            {
                                Id = Guid.NewGuid(),
                                Deviation = null,
                                Disable = false,
                                Number = boxNumber == masterBoxNumber ? 0 : realBoxNumber,
                                Size = newRandomSizesForStack[boxNumber - 1],
                                Width = 4, // fake width
                                Status = BoxStatus.Free,
                                Temperature = null,
                                Type = BoxType.Default,
                                DesireTemperature = null,
                                IsMaster = boxNumber == masterBoxNumber,
                                OrderBy = boxNumber,
                                StackId = stack.Id,
                                OpenTime = null
                            };

                            await _boxesDataController.InsertOrUpdateAsync(box);
                            // The master box takes Number 0, as in the fixed layout, and does not
                            // advance realBoxNumber.
                            if(boxNumber != masterBoxNumber)
                                realBoxNumber++;

                            // HardwareId is the box's 1-based position in its stack, so lock ids
                            // restart at 1 on each stack's controller while box Numbers keep
                            // counting up.
                            var lockItem = new Lock()
                            {
                                Id = Guid.NewGuid(),
                                Disable = false,
                                BoxId = box.Id,
                                ControllerId = controller.Id,
                                HardwareId = boxNumber
                            };

                            await _locksDataController.InsertOrUpdateAsync(lockItem);
                        }

                    }
                    else
                    {
                        // Non-master stacks fill the full maxHeight, with no reserved slot.
                        var newRandomSizesForStack =
                            GenerateSizesForBoxIn(availableSizesHeight, maxHeight);

                        for (var boxNumber = 1; boxNumber <= newRandomSizesForStack.Count; boxNumber++)
                        {
                            var box = new Box()
                            {
                                Id = Guid.NewGuid(),
                                Deviation = null,
                                Disable = false,
                                Number = realBoxNumber,
                                Size = newRandomSizesForStack[boxNumber - 1],
                                Width = 4, // fake width
                                Status = BoxStatus.Free,
                                Temperature = null,
                                Type = BoxType.Default,
                                DesireTemperature = null,
                                IsMaster = false,
                                OrderBy = boxNumber,
                                StackId = stack.Id,
                                OpenTime = null
                            };

                            await _boxesDataController.InsertOrUpdateAsync(box);
                            realBoxNumber++;

                            var lockItem = new Lock()
                            {
                                Id = Guid.NewGuid(),
                                Disable = false,
                                BoxId = box.Id,
                                ControllerId = controller.Id,
                                HardwareId = boxNumber
                            };

                            await _locksDataController.InsertOrUpdateAsync(lockItem);
                        }
                    }

                    // Each fake stack gets one enabled default light row with a zero range.
                    await _stackLightDataController.InsertOrUpdateAsync(new StackLightModel
                    {
                        Id = Guid.NewGuid(),
                        Enabled = true,
                        StartRange = 0,
                        EndRange = 0,
                        StackId = stack.Id
                    });

                }

                // The method reaches true only if no exception occurred. It does not check that
                // any box was created.
                return true;
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }
        
        /// <summary>
        /// Same rebuild as the overload above, but each stack is a grid: rows of random height,
        /// each split into cells of random width, and every cell becomes its own box with one lock.
        /// </summary>
        public async Task<bool> CreateFakeStructure(int countStacks, List<int> availableSizesHeight, List<int> availableSizesWidth, int maxHeight, int maxWidth)
        {
            try
            {
                await _stackLightDataController.RemoveAll();
                await _locksDataController.RemoveAll();
                await _stacksDataController.RemoveAll();
                await _boxInfoDetailsDataController.RemoveAll();
                await _boxesDataController.RemoveAll();
                await _controllersDataController.RemoveAll();

                var realBoxNumber = 1;

                for (var stackNumber = 1; stackNumber <= countStacks; stackNumber++)
                {
                    var stack = new StackBase()
                    {
                        Id = Guid.NewGuid(),
                        Description = "Fake Creation",
                        Number = stackNumber,
                        Options = "{}",
                        OrderBy = stackNumber,
                        Type = StackType.Default
                    };

                    await _stacksDataController.InsertOrUpdateAsync(stack);
                        
                    var controller = new Controller()
                    {
                        Id = Guid.NewGuid(),
                        BoundRate = 115200,
                        FirmwareVersion = 101,
                        PortName = "/dev/fake_port",
                        SlaveId = stack.Number,
                        HardwareVersion = 1,
                        SoftwareVersion = 1,
                        SerialNumber = 1,
                        IsWorking = true
                    };

                    await _controllersDataController.InsertOrUpdateAsync(controller);
                        
                        
                    if (stackNumber == (countStacks / 2) + 1)
                    {
                        var masterBoxNumber = 2;

                        // With the master flag set, FillMatrix returns a row at index 1 that holds
                        // a single full-width cell of height 6. That row index matches
                        // masterBoxNumber 2 in the 1-based loop below.
                        var newRandomSizesForStack =
                            FillMatrix(
                                availableSizesHeight, 
                                availableSizesWidth,
                                maxHeight, 
                                maxWidth,
                                true);

                        for (var boxNumber = 1; boxNumber <= newRandomSizesForStack.Length; boxNumber++)
                        {
                            // Every cell becomes a box. OrderBy and HardwareId come from the row
                            // index, so all cells of a row share them while Number goes up per
                            // cell. For example, a row 1 of [(4, 2), (4, 2)] gives two boxes with
                            // OrderBy 1 and HardwareId 1, and Numbers n and n + 1.
                            for (var j = 1; j <= newRandomSizesForStack[boxNumber - 1].Length; j++)
                            {
                                var box = new Box()
                                {
                                    Id = Guid.NewGuid(),
                                    Deviation = null,
                                    Disable = false,
                                    Number = boxNumber == masterBoxNumber ? 0 : realBoxNumber,
                                    Size = newRandomSizesForStack[boxNumber - 1][j - 1].height,
                                    Width = newRandomSizesForStack[boxNumber - 1][j - 1].width,
                                    Status = BoxStatus.Free,
                                    Temperature = null,
                                    Type = BoxType.Default,
                                    DesireTemperature = null,
                                    IsMaster = boxNumber == masterBoxNumber,
                                    OrderBy = boxNumber,
                                    StackId = stack.Id,
                                    OpenTime = null
                                };

                                await _boxesDataController.InsertOrUpdateAsync(box);
                                // Every cell in the master row counts as master, takes Number 0 and
                                // does not advance realBoxNumber. Since FillMatrix gives that row one
                                // cell, only one box is affected.
                                if(boxNumber != masterBoxNumber)
                                    realBoxNumber++;

                                var lockItem = new Lock()
                                {
                                    Id = Guid.NewGuid(),
                                    Disable = false,
                                    BoxId = box.Id,
                                    ControllerId = controller.Id,
                                    HardwareId = boxNumber
                                };

                                await _locksDataController.InsertOrUpdateAsync(lockItem);
                            }
                        }
                        
                    }
                    else
                    {
                        // Non-master stacks use the full maxHeight, and every row is split across
                        // maxWidth.
                        var newRandomSizesForStack = 
                            FillMatrix(
                                availableSizesHeight,
                                availableSizesWidth,
                                maxHeight,
                                maxWidth,
                                false);

                        for (var boxNumber = 1; boxNumber <= newRandomSizesForStack.Length; boxNumber++)
                        {
                            for (var j = 1; j <= newRandomSizesForStack[boxNumber - 1].Length; j++)
                            {
                            
                                var box = new Box()
                                {
                                    Id = Guid.NewGuid(),
                                    Deviation = null,
                                    Disable = false,
                                    Number = realBoxNumber,
                                    Size = newRandomSizesForStack[boxNumber - 1][j - 1].height,
                                    Width = newRandomSizesForStack[boxNumber - 1][j - 1].width,
                                    Status = BoxStatus.Free,
                                    Temperature = null,
                                    Type = BoxType.Default,
                                    DesireTemperature = null,
                                    IsMaster = false,
                                    OrderBy = boxNumber,
                                    StackId = stack.Id,
                                    OpenTime = null
                                };

                                await _boxesDataController.InsertOrUpdateAsync(box);
                                realBoxNumber++;

                                var lockItem = new Lock()
                                {
                                    Id = Guid.NewGuid(),
                                    Disable = false,
                                    BoxId = box.Id,
                                    ControllerId = controller.Id,
                                    HardwareId = boxNumber
                                };

                                await _locksDataController.InsertOrUpdateAsync(lockItem);
                            }
                        }
                    }

                    // One default light row is written per stack, as in the other builders.
                    await _stackLightDataController.InsertOrUpdateAsync(new StackLightModel
                    {
                        Id = Guid.NewGuid(),
                        Enabled = true,
                        StartRange = 0,
                        EndRange = 0,
                        StackId = stack.Id
                    });

                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Draws random sizes from the list until they add up exactly to maxSize. For example, with
        /// sizes {2, 4} and maxSize 6: 4 is accepted, a second 4 is skipped because 8 &gt; 6, then
        /// 2 is accepted and the sum 6 ends the loop. A maxSize of 0 returns an empty list at once.
        /// With an empty size list and a non-zero maxSize, the indexing throws, because Next(0)
        /// returns 0.
        /// </summary>
        private static List<int> GenerateSizesForBoxIn(List<int> listAvailableSizesOfBox, int maxSize)
        {
            var result = new List<int>();
            var rnd = new Random();
            var breakCounter = 0;
            while (result.Sum() != maxSize)
            {
                var randomIndex = rnd.Next(listAvailableSizesOfBox.Count);
                var randomBoxSize = listAvailableSizesOfBox[randomIndex];
                // The first draw is accepted even if it alone exceeds maxSize. The next pass then
                // sees the sum is too large and clears the list to start over. Later draws are
                // added only if they still fit.
                if (result.Sum() > maxSize)
                    result.Clear();
                else if (result.Count == 0)
                    result.Add(randomBoxSize);
                else if (result.Sum() + randomBoxSize <= maxSize)
                    result.Add(randomBoxSize);

                // Every pass counts, including the clearing passes and the rejected draws. After
                // 100 passes the result falls back to maxSize ones, even if 1 is not an available
                // size. For example, sizes {2, 4} can never reach 5, so the result becomes [1, 1,
                // 1, 1, 1].
                breakCounter++;
                if (breakCounter >= 100)
                    return Enumerable.Repeat(1, maxSize).ToList();
            }

            return result;
        }
        
        /// <summary>
        /// Builds a jagged array of rows. Each row has one height, and each cell in it has a width.
        /// The row heights add up to maxHeight, and each row's widths add up to maxWidth, except
        /// for the master row.
        /// </summary>
        public (int height, int width)[][] FillMatrix(List<int> availableSizesHeight, List<int> availableSizesWidth, int maxHeight, int maxWidth, bool createMasterBox)
        {
            if (createMasterBox)
            {
                var newRandomSizesForStackHeight =
                    GenerateSizesForBoxIn(availableSizesHeight, maxHeight - 6);

                // The master row's height of 6 is placed at index 1, after the first random row.
                // maxHeight must exceed 6 for this Insert to find a non-empty list.
                newRandomSizesForStackHeight.Insert(1, 6);

                var matrix = new (int height, int width)[newRandomSizesForStackHeight.Count][];

                for (var x = 0; x < newRandomSizesForStackHeight.Count; x++)
                {
                    // The master row is not split. It is a single cell spanning the whole
                    // maxWidth.
                    if (x == 1)
                    {
                        matrix[x] = new (int height, int width)[1];
                        matrix[x][0] = (newRandomSizesForStackHeight[x], maxWidth);
                    }
                    else
                    {
                        // Widths are drawn fresh for every row, so rows can hold different numbers
                        // of cells. For example, with maxWidth 4 and widths {2, 4}, one row can be
                        // [2, 2] and the next [4].
                        var newRandomSizesForStackWidth =
                            GenerateSizesForBoxIn(availableSizesWidth, maxWidth);

                        matrix[x] = new (int height, int width)[newRandomSizesForStackWidth.Count];

                        for (var y = 0; y < newRandomSizesForStackWidth.Count; y++)
                        {
                            // All cells in a row share the row's height, so a row of height 4 with
                            // widths [2, 2] gives (4, 2) and (4, 2).
                            matrix[x][y] = (newRandomSizesForStackHeight[x], newRandomSizesForStackWidth[y]);
                        }
                        
                    }
                    
                }
                return matrix;
            }
            else
            {
                var newRandomSizesForStackHeight =
                    GenerateSizesForBoxIn(availableSizesHeight, maxHeight);

                var matrix = new (int height, int width)[newRandomSizesForStackHeight.Count][];

                // Without a master, every row is split by widths, and the heights fill the whole
                // maxHeight.
                for (var x = 0; x < newRandomSizesForStackHeight.Count; x++)
                {
                    var newRandomSizesForStackWidth =
                        GenerateSizesForBoxIn(availableSizesWidth, maxWidth);

                    matrix[x] = new (int height, int width)[newRandomSizesForStackWidth.Count];

                    for (var y = 0; y < newRandomSizesForStackWidth.Count; y++)
                    {
                        matrix[x][y] = (newRandomSizesForStackHeight[x], newRandomSizesForStackWidth[y]);
                    }
                }
                return matrix;
            }
            
        }

        /// <summary>
        /// Builds a fixed five-stack layout, so development data can be reproduced without
        /// randomness.
        /// </summary>
        public async Task<bool> CreateHardcodeFakeStructure()
        {
            try
            {
                await _stackLightDataController.RemoveAll();
                await _locksDataController.RemoveAll();
                await _stacksDataController.RemoveAll();
                await _boxInfoDetailsDataController.RemoveAll();
                await _boxesDataController.RemoveAll();
                await _controllersDataController.RemoveAll();

                // Box numbering across the five stacks: stacks 1 and 2 take 1–10 and 11–20. Stack
                // 3 gives 21 to its first box, 0 to the master, then 22–25. Stack 4 takes 26–35
                // and stack 5 takes 36–42.
                var realBoxNumber = 1;

                for (var stackNumber = 1; stackNumber <= 5; stackNumber++)
                {
                    var stack = new StackBase()
                    {
                        Id = Guid.NewGuid(),
                        Description = "Fake Creation",
                        Number = stackNumber,
                        Options = "{}",
                        OrderBy = stackNumber,
                        Type = StackType.Default
                    };

                    await _stacksDataController.InsertOrUpdateAsync(stack);
                        
                    var controller = new Controller()
                    {
                        Id = Guid.NewGuid(),
                        BoundRate = 115200,
                        FirmwareVersion = 101,
                        PortName = "/dev/fake_port",
                        SlaveId = stack.Number,
                        HardwareVersion = 1,
                        SoftwareVersion = 1,
                        SerialNumber = 1,
                        IsWorking = true
                    };

                    await _controllersDataController.InsertOrUpdateAsync(controller);

                    // Stack 3 is the master stack here, matching countStacks / 2 + 1 for five
                    // stacks in the random builders.
                    if (stackNumber == 3)
                    {
                        var masterBoxNumber = 2;

                        // A single column of six width-4 boxes whose heights add up to 4 + 6 + 2 +
                        // 2 + 2 + 2 = 18. The master box of height 6 is second, as in the random
                        // builders.
                        var sizesForStack =
                            new List<(int height, int width, int orderby)>()
                            {
                                (4, 4, 1),
                                (6, 4, 2),
                                (2, 4, 3),
                                (2, 4, 4),
                                (2, 4, 5),
                                (2, 4, 6),
                            };

                        for (var boxNumber = 1; boxNumber <= sizesForStack.Count; boxNumber++)
                        {

                            var box = new Box()
                            {
                                Id = Guid.NewGuid(),
                                Deviation = null,
                                Disable = false,
                                Number = boxNumber == masterBoxNumber ? 0 : realBoxNumber,
                                Size = sizesForStack[boxNumber - 1].height,
                                Width = sizesForStack[boxNumber - 1].width,
                                Status = BoxStatus.Free,
                                Temperature = null,
                                Type = BoxType.Default,
                                DesireTemperature = null,
                                IsMaster = boxNumber == masterBoxNumber,
                                OrderBy = sizesForStack[boxNumber - 1].orderby,
                                StackId = stack.Id,
                                OpenTime = null
                            };

                            await _boxesDataController.InsertOrUpdateAsync(box);
                            if(boxNumber != masterBoxNumber)
                                realBoxNumber++;

                            var lockItem = new Lock()
                            {
                                Id = Guid.NewGuid(),
                                Disable = false,
                                BoxId = box.Id,
                                ControllerId = controller.Id,
                                HardwareId = boxNumber
                            };

                            await _locksDataController.InsertOrUpdateAsync(lockItem);
                        }
                    }
                    else if (stackNumber == 5)
                    {
                        // Boxes that share an OrderBy have widths adding up to 12, the width of
                        // the large box. The height of each OrderBy group adds up to 4 + 4 + 10 =
                        // 18, the same total as the other stacks.
                        var sizesForStack =
                            new List<(int height, int width, int orderby, int countLock)>()
                            {
                                (4, 4, 1, 1),
                                (4, 4, 1, 1),
                                (4, 4, 1, 1),
                                (4, 4, 2, 1),
                                (4, 4, 2, 1),
                                (4, 4, 2, 1),
                                (10, 12, 3, 2),
                            };

                        for (var boxNumber = 1; boxNumber <= sizesForStack.Count; boxNumber++)
                        {

                            var box = new Box()
                            {
                                Id = Guid.NewGuid(),
                                Deviation = null,
                                Disable = false,
                                Number = realBoxNumber,
                                Size = sizesForStack[boxNumber - 1].height,
                                Width = sizesForStack[boxNumber - 1].width,
                                Status = BoxStatus.Free,
                                Temperature = null,
                                Type = BoxType.Default,
                                DesireTemperature = null,
                                IsMaster = false,
                                OrderBy = sizesForStack[boxNumber - 1].orderby,
                                StackId = stack.Id,
                                OpenTime = null
                            };

                            await _boxesDataController.InsertOrUpdateAsync(box);
                            realBoxNumber++;

                            // A box gets as many locks as its countLock, and all of them share the
                            // box's position as HardwareId. Here the seventh, large box gets two
                            // locks, both with HardwareId 7.
                            for (var i = 0; i < sizesForStack[boxNumber - 1].countLock; i++)
                            {
                                var lockItem = new Lock()
                                {
                                    Id = Guid.NewGuid(),
                                    Disable = false,
                                    BoxId = box.Id,
                                    ControllerId = controller.Id,
                                    HardwareId = boxNumber
                                };

                                await _locksDataController.InsertOrUpdateAsync(lockItem);
                            }
                        }
                        
                    }
                    else
                    {
                        // Three rows of three width-4 boxes, then one 10 × 12 box. The heights of
                        // the OrderBy groups add up to 4 + 2 + 2 + 10 = 18, so stacks 1, 2 and 4
                        // match the height of stacks 3 and 5.
                        var sizesForStack =
                            new List<(int height, int width, int orderby, int countLock)>()
                            {
                                (4, 4, 1, 1),
                                (4, 4, 1, 1),
                                (4, 4, 1, 1),
                                (2, 4, 2, 1),
                                (2, 4, 2, 1),
                                (2, 4, 2, 1),
                                (2, 4, 3, 1),
                                (2, 4, 3, 1),
                                (2, 4, 3, 1),
                                (10, 12, 4, 2),
                            };

                        for (var boxNumber = 1; boxNumber <= sizesForStack.Count; boxNumber++)
                        {

                            var box = new Box()
                            {
                                Id = Guid.NewGuid(),
                                Deviation = null,
                                Disable = false,
                                Number = realBoxNumber,
                                Size = sizesForStack[boxNumber - 1].height,
                                Width = sizesForStack[boxNumber - 1].width,
                                Status = BoxStatus.Free,
                                Temperature = null,
                                Type = BoxType.Default,
                                DesireTemperature = null,
                                IsMaster = false,
                                OrderBy = sizesForStack[boxNumber - 1].orderby,
                                StackId = stack.Id,
                                OpenTime = null
                            };

                            await _boxesDataController.InsertOrUpdateAsync(box);
                            realBoxNumber++;


                            // As in stack 5, the last, large box gets two locks, both with
                            // HardwareId 10, its position in the stack.
                            for (var i = 0; i < sizesForStack[boxNumber - 1].countLock; i++)
                            {
                                var lockItem = new Lock()
                                {
                                    Id = Guid.NewGuid(),
                                    Disable = false,
                                    BoxId = box.Id,
                                    ControllerId = controller.Id,
                                    HardwareId = boxNumber
                                };

                                await _locksDataController.InsertOrUpdateAsync(lockItem);
                            }
                        }
                    }


                    

                    // Each stack ends with an enabled default light row, so later light lookups
                    // find one for every fake stack.
                    await _stackLightDataController.InsertOrUpdateAsync(new StackLightModel
                    {
                        Id = Guid.NewGuid(),
                        Enabled = true,
                        StartRange = 0,
                        EndRange = 0,
                        StackId = stack.Id
                    });

                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }
    }
}

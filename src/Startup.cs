/*
 * Registers the SQLite repository and the data controllers in dependency injection as singletons,
 * so each is created once and shared by every service that receives it. Also defines the UseHubs
 * pipeline hook.
 */
using System;
using LuggageBox.BasicStructure.DataAccess.Controller;
using LuggageBox.BasicStructure.Helpers;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

namespace LuggageBox.BasicStructure
{
    public static class Startup
    {
        private static ILogger Logger => Log.Logger.ForContext(typeof(Startup));
        
        /// <summary>
        /// Extension method that returns the same collection so registration calls can be chained;
        /// any state a controller holds lives as long as the container.
        /// </summary>
        public static IServiceCollection AddDataAccess(this IServiceCollection services)
        {
            // Registered under ISqLiteRepository, so consumers request the interface and receive
            // one shared SqLiteRepository.
            services.AddSingleton<ISqLiteRepository, SqLiteRepository>();
            
            services.AddSingleton<AdvancedSettingsDataController>();
            services.AddSingleton<BoxClientStatisticDataController>();
            services.AddSingleton<BoxesDataController>();
            services.AddSingleton<BoxInfoDetailsDataController>();
            services.AddSingleton<ChangedParcelsDataController>();
            services.AddSingleton<ControllersDataController>();
            services.AddSingleton<IntrusionInfoDataController>();
            services.AddSingleton<IssueReportsDataController>();
            services.AddSingleton<LocksDataController>();
            services.AddSingleton<LocksDataController>();
            services.AddSingleton<ParcelDataController>();
            services.AddSingleton<ParcelItemDataController>();
            services.AddSingleton<ReasonDataController>();
            services.AddSingleton<StackLightDataController>();
            services.AddSingleton<StacksDataController>();
            services.AddSingleton<SystemDataController>();
            services.AddSingleton<VisitDataController>();

            return services;
        }

        public static void UseHubs(this IApplicationBuilder app)
        {
            try
            {
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, so a failure here does not stop application
                // startup.
                Logger.Here().Error(e, e.Message);
            }
        }
    }
}

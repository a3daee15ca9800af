/*
 * Provides electricity for an entity it wraps. While the entity is enabled, it reports 500 kW of
 * capacity. It generates only when one of the entity's output buffers holds the given seawater
 * product at 10 units or more. GetCurrentMaxGeneration and GenerateAsMuchAs both check the
 * entity's enabled state and the buffer level. Nothing in this code removes seawater from the
 * buffer.
 */
using Mafi;
using Mafi.Core.Entities;
using Mafi.Core.Factory.ElectricPower;
using Mafi.Core.Products;
using Mafi.Core.Entities.Static;
using QuavaVik.Entities;

namespace QuavaVik.Components
{
    public class SeawaterPowerGenerator : IElectricityGenerator
    {
        private readonly IEntity m_entity;
        private readonly ProductProto m_seawaterProto;

        /// <summary>
        /// Capacity is 500 kW while the entity is enabled and zero when it is disabled.
        /// </summary>
        public Electricity MaxGenerationCapacity => m_entity.IsEnabled ? 500.Kw() : Electricity.Zero;

        public SeawaterPowerGenerator(IEntity entity, ProductProto seawaterProto)
        {
            m_entity = entity;
            m_seawaterProto = seawaterProto;
        }

        public Electricity GetCurrentMaxGeneration(out bool canGenerate)
        {
            canGenerate = m_entity.IsEnabled && HasEnoughSeawater();
            // When canGenerate is false the result is zero, even if capacity would be 500 kW.
            return canGenerate ? MaxGenerationCapacity : Electricity.Zero;
        }

        public Electricity GenerateAsMuchAs(Electricity freeCapacity, Electricity currentMaxGeneration)
        {
            // A zero or negative free capacity gives zero before any buffer is checked.
            if (!m_entity.IsEnabled || freeCapacity.IsNotPositive)
                return Electricity.Zero;

            if (!HasEnoughSeawater())
                return Electricity.Zero;

            if (m_entity is IEntityWithOutputBuffersForUi entityWithBuffers)
            {
                foreach (var buffer in entityWithBuffers.OutputBuffers)
                {
                    if (buffer.Product.Id == m_seawaterProto.Id && buffer.Quantity >= new Quantity(10))
                    {
                        // Returns the smaller of the two values; for example, 200 kW free against
                        // a 500 kW maximum gives 200 kW.
                        return freeCapacity.Min(currentMaxGeneration);
                    }
                }
            }
            return Electricity.Zero;
        }

        private bool HasEnoughSeawater()
        {
            if (m_entity is IEntityWithOutputBuffersForUi entityWithBuffers)
            {
                foreach (var buffer in entityWithBuffers.OutputBuffers)
                {
                    // The match is by product id and the bound is inclusive: 10 units passes, 9
                    // fails. An entity without output buffers never passes.
                    if (buffer.Product.Id == m_seawaterProto.Id && buffer.Quantity >= new Quantity(10))
                        return true;
                }
            }
            return false;
        }
    }
}

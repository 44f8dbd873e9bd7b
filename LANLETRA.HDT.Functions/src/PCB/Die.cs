/*
 * Represents the processor die a core sits on and reports its L2 cache size and whether that L2 is
 * on the die. Die.Create picks a subclass from the die ID and binds it to the core; the L2
 * properties run the subclass's UpdateL2CacheInfo on first use and then return values cached under
 * m_bL2InfoUpdated. DieK7 derives its values from the node's revision ID, while DieK8 and
 * DieClawhammer read one MSR from the target through the core's register list and decode its size
 * and bank bits.
 */
using System;
using LANLETRA.HDT.Functions.DB;
using LANLETRA.HDT.Functions.Registers;

namespace LANLETRA.HDT.Functions.PCB
{
	public abstract class Die
	{
		protected PROCESSOR_DIE_ID m_dieId;

		protected Core m_core;
		protected UInt16 m_L2CacheSizeInKB;
		protected bool m_L2CacheOnDie;
		/// <summary>
		/// Once true, both L2 properties return stored values without touching the target.
		/// </summary>
		protected bool m_bL2InfoUpdated=false;
		protected abstract bool UpdateL2CacheInfo();

		public Die() {}

		/// <summary>
		/// Subclass constructors take no arguments, so m_dieId and m_core are filled in here
		/// afterwards; UpdateL2CacheInfo needs m_core and so must not run before Create returns.
		/// Unlisted IDs throw ApplicationException.
		/// </summary>
		public static Die Create(PROCESSOR_DIE_ID dieId, Core core)
		{
			Die dieObject = null;

			switch(dieId)
			{
				case PROCESSOR_DIE_ID.K7SLOT:
				case PROCESSOR_DIE_ID.K7SOCKETA:
					dieObject = new DieK7();
					break;
				case PROCESSOR_DIE_ID.CLAWHAMMER:
					dieObject = new DieClawhammer();
					break;
				case PROCESSOR_DIE_ID.JACKHAMMER:
				case PROCESSOR_DIE_ID.SLEDGEHAMMER:
				case PROCESSOR_DIE_ID.DRILLHAMMER:
					dieObject = new DieK8();
					break;
				default:
					throw new ApplicationException("LANLETRA.HDT.Functions.Systems.Die.Create ( ):\n Invalid Die id used.");
			}

			dieObject.m_dieId = dieId;
			dieObject.m_core = core;
			return dieObject;
		}

		/// <summary>
		/// First read calls UpdateL2CacheInfo and throws ApplicationException if it returns false;
		/// the same flag covers L2CacheOnDie, so a successful first read of either serves both.
		/// </summary>
		public UInt16 L2CacheSizeInKB
		{
			get
			{
				if(m_bL2InfoUpdated)
					return m_L2CacheSizeInKB;

				if(!UpdateL2CacheInfo())
					throw new ApplicationException("LANLETRA.HDT.Functions.Systems.Die.L2CacheSizeInKB:\n Failed to update L2 Cache size from target.");

				return m_L2CacheSizeInKB;
			}
		}

		public bool L2CacheOnDie
		{
			get
			{
				if(m_bL2InfoUpdated)
					return m_L2CacheOnDie;

				if(!UpdateL2CacheInfo())
					throw new ApplicationException("LANLETRA.HDT.Functions.Systems.Die.L2CacheSizeInKB:\n Failed to update L2 Cache size from target.");

				return m_L2CacheOnDie;
			}
		}

		/// <summary>
		/// Re-reads the target even when values are already cached, then returns the refreshed size
		/// through the ref argument and the on-die flag as the result.
		/// </summary>
		protected virtual bool UpdateAndGetL2SizeInKB(ref UInt16 L2CacheSizeInKB)
		{
			if(!UpdateL2CacheInfo())
				throw new ApplicationException("LANLETRA.HDT.Functions.Systems.Die.UpdateAndGetL2SizeInKB ( ):\n Failed to update L2 Cache size from target.");
			L2CacheSizeInKB = this.L2CacheSizeInKB;
			return L2CacheOnDie;
		}
	}

	public class DieK7 : Die
	{
		public DieK7(){}

		/// <summary>
		/// RevId below 3 means 256 KB off the die; RevId 3 means 128 KB on the die; 4 or above
		/// means 256 KB on the die.
		/// </summary>
		protected override bool UpdateL2CacheInfo()
		{
			m_L2CacheOnDie = true;
			m_L2CacheSizeInKB = 256;

			if(0x3 > m_core.Node.RevId)
				m_L2CacheOnDie = false;
			else
				if(0x4 > m_core.Node.RevId)
					m_L2CacheSizeInKB = 128;

			m_bL2InfoUpdated = true;
			return true;
		}
	}

	public class DieK8 : Die
	{
		public DieK8(){}

		/// <summary>
		/// L2SZ bits are tested from bit 0 upward, so the lowest set bit picks the formula; an L2SZ
		/// of 0 keeps the 0x400 default, giving 1024 KB.
		/// </summary>
		protected override bool UpdateL2CacheInfo()
		{
			byte L2SZ = 0; byte L2BANK = 0;

			if(!ReadIL2SizeRegion(ref L2SZ, ref L2BANK))
				throw new ApplicationException("LANLETRA.HDT.Functions.Systems.DieK8.UpdateL2CacheInfo ( ):\n Either Processor object or register SYS_INITL invalid");

			UInt16 size = 0x400;
			// Example: L2SZ=1, L2BANK=2 gives 128 + 64*2 = 256 KB.
			if(0 < (L2SZ & 0x1))
			{
				size = 128;
				size += (UInt16)(64*L2BANK);
				m_L2CacheSizeInKB = size;
			}
			else
				if(0 < (L2SZ & 0x2))
				{
					size = 256;
					// Only bits 1 and 2 of L2BANK count here: L2BANK=3 gives 256 + 128*2 = 512 KB.
					size += (UInt16)(128*(L2BANK & 6));
					m_L2CacheSizeInKB = size;
				}
				else if(0 < (L2SZ & 0x4))
						{
							size = 512;
							// Example: L2SZ=4 with L2BANK=4 gives 1024 KB; with L2BANK=3 it stays
							// 512 KB.
							if(0 < (L2BANK & 0x4))
								size += 512;
							m_L2CacheSizeInKB = size;
						}
						else if(0x1 > L2SZ)
							{
								m_L2CacheSizeInKB = size;
							}
							else
							{
								m_bL2InfoUpdated = false;
								return false;
							}
			return true;
		}

		protected virtual bool ReadIL2SizeRegion(ref byte nIL2Size, ref byte nIL2Region)
		{
			// Returns false when the register is not in the core's list or the target read fails;
			// callers then throw.
			Register reg = m_core.RegisterArray.RegisterByAddress_Class(0xC0012112,REG_CLASS.MSR);
			if(reg == null)
				return false;
			if(!reg.ReadTarget())
				return false;
			UInt64 regValue = reg.Value;
			// L2SZ takes bits 28 to 30 (0 to 7). L2BANK puts bit 12 at weight 4 and bits 2 and 3
			// at weights 1 and 2, so it also ranges 0 to 7.
			nIL2Size   = (byte)((regValue & 0x70000000) >> 28);
			nIL2Region = (byte)(((regValue & 0x1000) >> 10) + ((regValue & 0xC) >> 2));
			// Marking the info as updated here means that later property reads use the cached
			// values; a caller that then returns false clears the mark again.
			m_bL2InfoUpdated = true;
			return true;
		}
	}

	public class DieClawhammer : DieK8
	{
		public DieClawhammer() {}

		/// <summary>
		/// Accepts only two encodings: L2SZ bit 0 with L2BANK 0 or 1, giving 128 or 256 KB, and
		/// L2SZ bit 1 with L2BANK 0, giving 256 KB. Anything else clears the cache flag and returns
		/// false, so the L2 property that asked throws.
		/// </summary>
		protected override bool UpdateL2CacheInfo()
		{
			byte L2SZ = 0; byte L2BANK = 0;
			if(!ReadIL2SizeRegion(ref L2SZ, ref L2BANK))
				throw new ApplicationException("LANLETRA.HDT.Functions.Systems.DieClawhammer.UpdateL2CacheInfo ( ):\n Either Processor object or register SYS_INITL invalid");

			UInt16 size = 0x100;
			if((0 < (L2SZ & 0x1)) && (0x2 > L2BANK))
			{
				size = 128;
				if(0x1 == L2BANK)
					size += 128;
				m_L2CacheSizeInKB = size;
				return true;
			}
			else
				if((0 < (L2SZ & 0x2)) && (0x1 > L2BANK))
				{
					m_L2CacheSizeInKB = size;
					return true;
				}
			m_bL2InfoUpdated = false;
			return false;
		}
	}
}

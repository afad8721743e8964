using System;

namespace TelviDex
{
    public class HogaPrice
    {
        // ──────────────────────────────────────────────
        // 주식시장 코드(KOSPI/KOSDAQ) 조회
        //
        // Common.itemInfoList 에 종목 시장 정보가 있으면
        // 그 값을 사용, 없으면 KOSPI 로 폴백.
        //
        // ItemInfo.market 을 쓰는 이유:
        //   - KOSPI/KOSDAQ 은 가격대별 호가단위가 다름
        //   - ELW/ETF/ETN 은 별도 호가단위 적용
        // ──────────────────────────────────────────────
        public string getMarket(string itemCode)
        {
            // Falls back to KOSPI when the list is empty or the item is unknown, so those items
            // use the stock tick table.
            if (Common.itemInfoList == null || Common.itemInfoList.Count == 0)
                return "KOSPI";   // 정보 없으면 KOSPI 기본값

            var found = Common.itemInfoList.Find(o => o.itemCode == itemCode);
            if (found == null || string.IsNullOrEmpty(found.market))
                return "KOSPI";   // 미매핑 시 KOSPI 폴백

            return found.market;  // "KOSPI" 또는 "KOSDAQ"
        }

        // ──────────────────────────────────────────────
        // 가격대별 1호가 단위 계산 (코스피 / 코스닥 / ETF·ETN / ELW)
        //
        // 구간    코스피/코스닥           ETF/ETN             ELW
        // ~2천   1원                    1원(<2000)            5원
        // ~5천   5원                    5원                   5원
        // ~2만  10원                   5원                   5원
        // ~5만  50원                   5원                   5원
        // ~20만 100원                  5원                   5원
        // ~50만 500원                  5원                   5원
        // 50만~ 1000원                 5원                   5원
        //
        private double clacHogaUnit(double price, string jang)
        {
            // jang is compared exactly, so lower-case or other market names use the stock table.
            if ("ETF".Equals(jang) || "ETN".Equals(jang))
            {
                return price < 2000 ? 1 : 5;
            }
            if ("ELW".Equals(jang))
            {
                return 5;
            }
            if (price < 2000) return 1;
            if (price < 5000) return 5;
            if (price < 20000) return 10;
            if (price < 50000) return 50;
            if (price < 200000) return 100;
            if (price < 500000) return 500;
            else return 1000;
        }

        // 주어진 가격에서 호가단위 내림(낮춤) — 보통가격 계산시 사용
        private double snapHoga(double price, string market)
        {
            // Non-positive prices become 0.
            if (price <= 0) return 0;
            double unit = clacHogaUnit(price, market);
            // 현재 구간 단위로 내림
            return Math.Truncate(price / unit) * unit;
        }

        /// <summary>
        /// 현재 호가에서 위로 1호가
        /// </summary>
        private double upOneHoga(double price, string market)
        {
            double snapped = snapHoga(price, market);
            // Starting from 0, the first step is the smallest unit for the market.
            if (snapped <= 0) return clacHogaUnit(1, market);
            // The unit is taken at the snapped price, so 4,995 + 5 gives 5,000, and the next step
            // up uses 10.
            double unit = clacHogaUnit(snapped, market);
            return snapped + unit;
        }

        /// <summary>
        /// 현재 호가에서 아래로 1호가
        /// </summary>
        private double downOneHoga(double price, string market)
        {
            double snapped = snapHoga(price, market);
            // 구간 경계를 넘어갈 수 있으므로 -1 후 다시 스냅
            double candidate = snapped - 1;
            // Never goes to 0 or below; at the floor the price stays put.
            if (candidate <= 0) return snapped;
            return snapHoga(candidate, market);
        }

        // ──────────────────────────────────────────────
        // 임의의 가격을 유효한 호가로 보정
        // ──────────────────────────────────────────────
        public double normalizeHoga(double price, string itemCode)
        {
            return snapHoga(price, getMarket(itemCode));
        }

        // 등호가 여부 확인
        public bool isValidHoga(double price, string itemCode)
        {
            // Non-positive prices are never valid.
            if (price <= 0) return false;
            string market = getMarket(itemCode);
            // snapHoga 결과와 원래 가격이 같으면 유효한 호가
            return Math.Abs(snapHoga(price, market) - price) < 0.0001;
        }

        // ──────────────────────────────────────────────
        // 현재가에서 호가 이동한 근방가(보통가) 계산
        // ──────────────────────────────────────────────
        public double getHogaPriceNear(double currentPrice, int hogadifference, string itemCode)
        {
            return getHogaPrice(currentPrice, hogadifference, itemCode);
        }

        // ──────────────────────────────────────────────
        // 현재 가격에서 hogadifference 만큼 호가 이동
        // 양수 = 위(매도 방향), 음수 = 아래(매수 방향)
        // ──────────────────────────────────────────────
        /// <summary>
        /// 근방가로 현재가격(보통가격) 계산
        /// </summary>
        public double getHogaPrice(double currentPrice, int hogadifference, string itemCode)
        {
            string market = getMarket(itemCode);
            // 시작점을 유효한 호가로 정렬
            double result = snapHoga(currentPrice, market);

            // Each step is applied one at a time, so the tick size may change partway when a band
            // edge is crossed. 0 returns just the snapped start price.
            for (int i = 0; i < Math.Abs(hogadifference); i++)
            {
                if (hogadifference < 0)
                    result = downOneHoga(result, market);
                else if (hogadifference > 0)
                    result = upOneHoga(result, market);
            }

            return result;
        }

        // ──────────────────────────────────────────────
        // 퍼센트 기반 가격 제안
        // ──────────────────────────────────────────────
        /// <summary>
        /// %으로 현재가격(보통가격) 계산
        /// </summary>
        public double getHogaPercentPrice(double currentPrice, double rate, int plusMinus, string itemCode)
        {
            string market = getMarket(itemCode);
            // 호가단위 종목별 동적 계산
            double unit = clacHogaUnit(currentPrice * rate, market);
            double targetPrice = currentPrice * rate;
            // Rounded up to whole ticks. Example: 10,000 at rate 1.03 gives 300 / 10 = 30 ticks.
            // plusMinus then sets the direction, and its size scales the count.
            int plusMinusTickCount = (int)Math.Ceiling((targetPrice - currentPrice) / unit);
            plusMinusTickCount = plusMinusTickCount * plusMinus;
            return getHogaPrice(currentPrice, plusMinusTickCount, itemCode);
        }
    }
}

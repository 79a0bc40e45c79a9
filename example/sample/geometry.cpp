#include "stdafx.h"
#include "geometry.h"

namespace geo
{
    double Vector::length() const
    {
        return std::sqrt(x_ * x_ + y_ * y_);
    }

    /* Sums the lengths; the loop is what an analysis looks at. */
    double sum_of_lengths(const Vector* vectors, int count)
    {
        double total = 0;
        for (int i = 0; i < count; i++)
        {
            total += vectors[i].length();
        }
        return total;
    }
}
